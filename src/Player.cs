/*
 * Runs the player character each turn. LoadInput turns keyboard, joystick and swipe input into one
 * cardinal direction. BeginTurn then resolves that direction into a walk, a crate push, a swap or
 * an attack, shaped by the equipped weapon. Main and EndTurn pass through to any follower only on
 * turns the player moved. Equip sets the weapon and its charges, which BeginTurn reads and spends.
 * lastDir and lastState feed back into the next LoadInput to block repeated bumps. Danger markers
 * are kept per direction plus NONE and fade in after a delay. Death, DeathAnim, CreateRespawnAnim,
 * Revive and ExitLevel handle leaving play.
 */
using UnityEngine;
using System.Collections.Generic;

public class Player : Actor {
    public static float SWIPE_TOLERANCE = 5f;
    public const int BUMP_DELAY = 6;
    public const int DANGER_DELAY = 15;
    public const float DANGER_FADE_STEP = 0.1f;
    public static int CHARGE_FX_DELAY = 2;
    public const bool Z_KEY_TO_DEBUG_MOVING = false;

    /// <summary>
    /// Direction chosen for the coming turn; NONE makes BeginTurn idle.
    /// </summary>
    public Tile.Dir input;
    public int inputCount;
    public Tile.Dir lastDir;
    public Actor.State lastState;
    /// <summary>
    /// True while a cardinal direction was accepted on the previous LoadInput; used with lastState
    /// to swallow a held key after a bump.
    /// </summary>
    public bool keyDown;
    public bool justTriggeredSwitch;
    /// <summary>
    /// Count of consecutive LoadInput calls with a direction held; Stupid reacts once it exceeds 4.
    /// </summary>
    public int keyRepeat;
    /// <summary>
    /// Input from the previous LoadInput, so a non-NONE value means the key was already held.
    /// </summary>
    public Tile.Dir dirRepeat;
    /// <summary>
    /// Holds at most the last four positions walked to by the axe and the shared no-weapon branch.
    /// </summary>
    public Queue<Pos> trail;
    public bool deathHide;
    public Tile.Dir deathDir;
    public int stepSound;
    public Weapon.Type weaponType = Weapon.Type.NONE;
    public int weaponCharges;
    public List<Tile> targets;
    /// <summary>
    /// danger, dangerOutline and dangerFade are keyed by every direction in Tile.DIRS plus NONE,
    /// and are filled together in the constructor.
    /// </summary>
    public Dictionary<Tile.Dir, Anim> danger;
    public Dictionary<Tile.Dir, Anim> dangerOutline;
    public Dictionary<Tile.Dir, float> dangerFade;
    /// <summary>
    /// Countdown before danger markers start fading in; DANGER_DELAY means hidden and idle, 0 means
    /// fading is active.
    /// </summary>
    public int dangerCount;
    public Anim respawnAnim;
    public string slashString;

    public static bool touchDevice;

    public Player(int x, int y, Tile.Dir dir) : base("Player", x, y, true) {
        Debug.Log("PLAYER");
        // A NONE direction falls back to DOWN, so the initial scene name always comes from a real
        // direction.
        this.dir = dir == Tile.Dir.NONE ? Tile.Dir.DOWN : dir;
        this.team = Tile.Team.PLAYER;
        this.prop |= Tile.Prop.HEAVY;
        Tile.map.enemyTargets.Add(this);
        targets = new List<Tile>();
        trail = new Queue<Pos>();
        this.anim = Tile.map.AddAnim(
            this.renderer,
            this.depthSorter,
            Lib.inst.playerScenes,
            Tile.DIR_TO_STRING[this.dir],
            false
        );
        dangerCount = DANGER_DELAY;
        danger = new Dictionary<Tile.Dir, Anim>();
        dangerOutline = new Dictionary<Tile.Dir, Anim>();
        dangerFade = new Dictionary<Tile.Dir, float>();
        // One pass per entry of Tile.DIRS plus a final pass with NONE, creating a hidden cross and
        // outline for each key.
        for (int i = 0; i < Tile.DIRS.Length + 1; i++) {
            Tile.Dir dangerDir = Tile.Dir.NONE;
            if (i < Tile.DIRS.Length) {
                dangerDir = Tile.DIRS[i];
            }
            SpriteRenderer spriteRenderer = Tile.gc.CreateSpriteObj(
                Lib.inst.dangerCross[0],
                ToVector3(dangerDir),
                "tile",
                "dangerCross" + i
            );
            spriteRenderer.color = Tile.HIDE_COL;
            // DepthSorter.last refers to the sorter made by the CreateSpriteObj call just above,
            // so this must follow it directly.
            DepthSorter.last.zPos = 3f;
            danger[dangerDir] = Tile.map.AddAnim(
                spriteRenderer,
                DepthSorter.last,
                Lib.inst.dangerCrossScenes,
                "idle",
                false
            );
            spriteRenderer = Tile.gc.CreateSpriteObj(
                Lib.inst.dangerCrossOutline[0],
                ToVector3(dangerDir),
                "overlay",
                "dangerCrossOutline" + i,
                null,
                false
            );
            spriteRenderer.color = Tile.HIDE_COL;
            // The outline lives on the overlay layer with no depth sorter, unlike the cross above.
            dangerOutline[dangerDir] = Tile.map.AddAnim(
                spriteRenderer,
                null,
                Lib.inst.dangerCrossScenes,
                "outline",
                false
            );
            dangerFade[dangerDir] = 0f;
        }
        // Sets slashString and the weapon UI to the unarmed state without the panel flash.
        Equip(Weapon.Type.NONE, 0, false);
    }

    public override void GetSprite() {
        base.GetSprite();
    }

    /// <summary>
    /// Resolves one turn from input. A crate ahead is pushed, and a swappable actor on a team is
    /// swapped with. Otherwise the weapon switch decides what counts as an attack. All weapon cases
    /// except the axe fall through to NONE, which does the hit, move and state choice. The result
    /// is one of ATTACK, WALK, NOPE or SWAP, or whatever state SetSwap leaves.
    /// </summary>
    public override void BeginTurn() {
        if (input == Tile.Dir.NONE) {
            state = State.IDLE;
            return;
        }
        dir = input;
        SetTarget(dir);
        anim.SetScene(Tile.DIR_TO_STRING[dir], false);
        if (target is Crate) {
            // On a failed push the move is flagged as blocked and the state becomes NOPE; on
            // success both player and crate get the same actionTaken stamp.
            bool success = (target as Crate).Push(dir);
            SetMove(dir, !success);
            if (success) {
                state = State.WALK;
                actionTaken = (target as Crate).actionTaken = Tile.gc.actionCount;
            } else {
                state = State.NOPE;
            }
            target = null;
        } else if (target is Actor && ((target.prop & Prop.SWAPPABLE) != 0) && target.team != Tile.Team.NONE) {
            SetSwap(dir, target as Actor);
        } else {
            bool fatal = false;
            // A default attack needs a target on another team, or any collectible target.
            bool attack = target != null && (target.team != team || (target.prop & Prop.COLLECTIBLE) != 0);
            bool useCharge = false;
            Tile tile = null;
            switch (weaponType) {
                case Weapon.Type.AXE:
                    // The axe hits the two front diagonals and the tile straight ahead; the list
                    // is rebuilt every turn.
                    targets.Clear();
                    tile = GetAttackable(pos.Dir(dir, 1).Dir(Tile.DIR_LEFT[dir], 1));
                    if (tile != null) {
                        targets.Add(tile);
                    }
                    if (attack) {
                        targets.Add(target);
                    }
                    tile = GetAttackable(pos.Dir(dir, 1).Dir(Tile.DIR_RIGHT[dir], 1));
                    if (tile != null) {
                        targets.Add(tile);
                    }
                    attack = (targets.Count > 0);
                    // The flag is raised when attacking or when CanWalk fails; pos == oldPos
                    // afterward is what separates a blocked bump (NOPE) from a walk.
                    SetMove(dir, attack || !CanWalk(dir));
                    if (attack) {
                        for (int i = 0; i < targets.Count; i++) {
                            if (targets[i].active) {
                                targets[i].Hit(this, false);
                            }
                        }
                        // AttackAnim reads target only for hammer, spear and bow, so for the axe
                        // the front target may be null here.
                        AttackAnim(target);
                        Tile.gc.camControl.ShakeDir(dir, 4);
                        state = State.ATTACK;
                    } else if (pos == oldPos) {
                        state = State.NOPE;
                    } else {
                        state = State.WALK;
                        trail.Enqueue(pos);
                        if (trail.Count > 4) {
                            trail.Dequeue();
                        }
                    }
                    break;
                case Weapon.Type.DAGGERS:
                    if (attack) {
                        // Daggers also hit whatever attackable tile is directly behind the player,
                        // then resolve the front attack as unarmed.
                        tile = GetAttackable(this.pos.Dir(Tile.FLIP_DIR[this.dir], 1));
                        if (tile != null) {
                            tile.Hit(this, false);
                        }
                    }
                    goto case Weapon.Type.NONE;
                case Weapon.Type.HAMMER:
                    // With nothing attackable ahead, a PUSH tile in front becomes a fatal hit that
                    // costs one charge; this is the only place useCharge is set.
                    if (!attack) {
                        Map.map.occupied.TryGetValue(pos.Dir(dir, 1), out tile);
                        if (tile != null && (tile.prop & Prop.PUSH) != 0) {
                            attack = true;
                            fatal = true;
                            target = tile;
                            useCharge = true;
                        }
                    }
                    goto case Weapon.Type.NONE;
                case Weapon.Type.SPEAR:
                    // The spear reaches two tiles only when the front tile is empty, is not a
                    // wall, and holds no follower, friend, ignored or pushable occupant.
                    if (!attack && target == null) {
                        Map.map.tiles.TryGetValue(pos.Dir(dir, 1), out tile);
                        if (tile == null || (tile.prop & Prop.WALL) == 0) {
                            Map.map.occupied.TryGetValue(pos.Dir(dir, 1), out tile);
                            if (tile == null || (tile.prop & (Prop.FOLLOWER | Prop.FRIEND | Prop.PLAYER_IGNORE | Prop.PUSH)) == 0) {
                                target = GetAttackable(pos.Dir(dir, 2));
                                attack = (target != null);
                            }
                        }
                    }
                    goto case Weapon.Type.NONE;
                case Weapon.Type.BOW:
                    if (!attack && target == null) {
                        // The bow scans with step 0 to 2: it checks tile step + 1 for walls and
                        // blockers and aims at tile step + 2. The reach is therefore 2 to 4 tiles,
                        // and the scan stops at the first wall, blocker or hit.
                        for (int step = 0; step < 3; step++) {
                            Map.map.tiles.TryGetValue(pos.Dir(dir, step + 1), out tile);
                            if (tile == null || (tile.prop & Prop.WALL) == 0) {
                                Map.map.occupied.TryGetValue(pos.Dir(dir, step + 1), out tile);
                                if (tile == null || (tile.prop & (Prop.FOLLOWER | Prop.FRIEND | Prop.PLAYER_IGNORE | Prop.PUSH)) == 0) {
                                    target = GetAttackable(pos.Dir(dir, step + 2));
                                    attack = (target != null);
                                    if (attack) {
                                        break;
                                    }
                                } else if (tile != null) {
                                    break;
                                }
                            } else {
                                break;
                            }
                        }
                    }
                    goto case Weapon.Type.NONE;
                case Weapon.Type.NONE:
                    SetMove(dir, attack || !CanWalk(dir));
                    if (attack) {
                        // An already inactive target takes no hit, but the turn still counts as an
                        // attack.
                        if (target.active) {
                            target.Hit(this, fatal);
                            // Own-team collectibles are hit without a slash animation or charge
                            // use.
                            if (target.team != team) {
                                AttackAnim(target);
                                if (useCharge) {
                                    weaponCharges--;
                                    Tile.gc.gameUI.SetWeaponCharge(weaponCharges, true);
                                    // When charges run out they are clamped to 0, the break effect
                                    // and sound play, and the player is re-equipped unarmed with
                                    // the flash.
                                    if (weaponCharges <= 0) {
                                        weaponCharges = 0;
                                        string scene = Weapon.SLASH[weaponType] + "Break";
                                        Tile.map.TempAnim(
                                            ToVector3(Tile.Dir.NONE),
                                            scene,
                                            Lib.inst.weaponEquipScenes,
                                            scene,
                                            0,
                                            true,
                                            FX_Z,
                                            "tile"
                                        );
                                        SoundManager.QueueSound("weapon-break");
                                        Equip(Weapon.Type.NONE, 0);
                                    }
                                }
                            }
                        }
                        Tile.gc.camControl.ShakeDir(dir, 4);
                        state = State.ATTACK;
                    } else if (pos == oldPos) {
                        state = Actor.State.NOPE;
                    } else {
                        state = State.WALK;
                        trail.Enqueue(pos);
                        if (trail.Count > 4) {
                            trail.Dequeue();
                        }
                    }
                    break;
            }
        }
        // LoadInput compares against these to swallow input held against a wall after a NOPE.
        lastState = state;
        lastDir = dir;
        switch (state) {
            case Actor.State.WALK:
                SoundManager.QueueDistSound("step" + (stepSound + 1), Tile.gc.player.pos.DistTo(pos));
                // Alternates step1 and step2 on every walk or swap.
                stepSound ^= 1;
                // Dust appears only when the tile left exists and is not oil.
                if (Tile.map.tiles.ContainsKey(oldPos) && (Tile.map.tiles[oldPos].prop & Prop.OIL) == 0) {
                    Tile.map.TempAnim(Tile.Vector3AtTile(oldPos), "stepDust", Lib.inst.stepDustScenes, "idle", 0, true, DUST_Z, "tile");
                }
                break;
            case Actor.State.NOPE:
                SoundManager.QueueSound("thud_" + Rng.GetInt1(3));
                break;
            case Actor.State.SWAP:
                goto case Actor.State.WALK;
        }
        // Refreshes floor from the position after this turn's move.
        Tile.map.tiles.TryGetValue(pos, out floor);
        if (this.follower != null) {
            // The follower acts only on turns the player changed tile; Main and EndTurn use the
            // same test so the follower stays in step.
            if (base.state == State.WALK || base.state == State.SWAP || base.state == State.SLIDING) {
                this.follower.BeginTurn();
            }
        }
    }

    /// <summary>
    /// Chooses what the player may hit at p. A MONSTER in reserved whose own pos is p comes first,
    /// unless it is ignored, pushable or a crate. Otherwise the occupant of p qualifies if it is on
    /// another team and is not ignored, pushable or a crate, or if it is collectible. Returns null
    /// when nothing qualifies.
    /// </summary>
    public Tile GetAttackable(Pos p) {
        Tile attackable = null;
        Map.map.occupied.TryGetValue(p, out attackable);
        Tile reserved = null;
        Map.map.reserved.TryGetValue(p, out reserved);
        if (reserved != null && (reserved.prop & Tile.Prop.MONSTER) != 0
        && (reserved.prop & (Prop.PLAYER_IGNORE | Prop.PUSH | Prop.CRATE)) == 0
        && p == reserved.pos) {
            attackable = reserved;
            return reserved;
        }
        if (attackable != null && ((attackable.team != this.team
        && (attackable.prop & (Prop.PLAYER_IGNORE | Prop.PUSH | Prop.CRATE)) == 0)
        || (attackable.prop & Prop.COLLECTIBLE) != 0)) {
            return attackable;
        }
        return null;
    }

    public override void Main() {
        base.Main();
        if (this.follower != null) {
            if (base.state == State.WALK || base.state == State.SWAP || base.state == State.SLIDING) {
                this.follower.Main();
            }
        }
    }

    public override void EndTurn() {
        base.EndTurn();
        if (this.follower != null) {
            if (base.state == State.WALK || base.state == State.SWAP || base.state == State.SLIDING) {
                this.follower.EndTurn();
            }
        }
        // After base.EndTurn, the camera and every danger marker are moved to the player's current
        // position so they track the finished move.
        Tile.gc.camControl.setTarget(ToCam(Tile.Dir.NONE));
        for (int i = 0; i < Tile.DIRS.Length + 1; i++) {
            Tile.Dir dir = Tile.Dir.NONE;
            if (i < Tile.DIRS.Length) {
                dir = Tile.DIRS[i];
            }
            Vector3 position = ToVector3(dir);
            dangerOutline[dir].transform.localPosition = position;
            danger[dir].transform.localPosition = position;
        }
    }

    /// <summary>
    /// Any hit kills the player; the follower is released first, and the source's facing is kept
    /// for the death shake.
    /// </summary>
    public override void Hit(Tile source, bool fatal = false) {
        if (follower != null) {
            follower.EndFollowing();
        }
        deathDir = source.dir;
        Death(true);
    }

    public override void AttackAnim(Tile target) {
        // The scene suffix is "Big" for a hammer on a PUSH tile, the tile distance for spear and
        // bow (a bow target 3 tiles away plays slashString + "3"), and empty otherwise.
        string path = string.Empty;
        switch (weaponType) {
            case Weapon.Type.HAMMER:
                if ((target.prop & Tile.Prop.PUSH) != 0) {
                    path = "Big";
                }
                break;
            case Weapon.Type.SPEAR:
                path = pos.DistTo(target.pos).ToString();
                break;
            case Weapon.Type.BOW:
                path = pos.DistTo(target.pos).ToString();
                break;
        }
        Anim anim = Tile.map.TempAnim(
            Tile.Vector3TileOffset(pos, 0f, -0.25f),
            "playerSlash",
            Lib.inst.slashScenes,
            slashString + path,
            0,
            false,
            0f,
            "tile"
        );
        SoundManager.QueueSound("punch-" + Rng.GetInt1(3));
        // The slash turns with the player's facing, not the direction to the target.
        anim.transform.localRotation = Tile.DIR_TO_ROT[dir];
        anim.renderer.sortingLayerName = "fx";
    }

    /// <summary>
    /// Takes the player out of play once; later calls return early. hide decides whether DeathAnim
    /// hides the sprite and spawns debris.
    /// </summary>
    private void Death(bool hide = true) {
        if (!active) {
            return;
        }
        deathHide = hide;
        Map.map.occupied.Remove(pos);
        Map.map.walkDist[pos] = int.MaxValue;
        Debug.Log("DEATH");
        // Records the camera's start: its current position in MAIN mode, or the player-centred
        // position otherwise.
        if (GameController.mode == GameController.Mode.MAIN) {
            Map.camStart = Tile.gc.camControl.cam.transform.localPosition;
        } else {
            Map.camStart = ToCam(Tile.Dir.NONE);
        }
        anim.SetScene("surprise", false);
        SoundManager.QueueDistSound("player_death_shock", Tile.gc.player.pos.DistTo(pos));
        Tile.gc.GameOver();
        active = false;
    }

    /// <summary>
    /// Runs after Death. A hidden death blanks sprite and shadow and spawns debris; an unhidden
    /// one, as from LoadInput when trapped, only shakes.
    /// </summary>
    public void DeathAnim() {
        if (deathHide) {
            renderer.color = Tile.HIDE_COL;
            shadowRender.color = Tile.HIDE_COL;
            // Set here and cleared again in Revive.
            depthSorter.lockCol = true;
            CreateDebris(Lib.inst.playerDebris, Lib.inst.playerSetDebris);
            SoundManager.QueueDistSound("player_death_explode", Tile.gc.player.pos.DistTo(pos));
        }
        Tile.gc.camControl.ShakeDir(deathDir, 8);
    }

    public void CreateRespawnAnim() {
        // Places the respawn marker on the player; Revive destroys it, so this must run first or
        // respawnAnim is null there.
        SpriteRenderer s = Tile.gc.CreateSpriteObj(Lib.inst.blank, ToVector3(Tile.Dir.NONE), "overlay", "respawn", null, false);
        respawnAnim = Tile.map.AddAnim(s, null, Lib.inst.respawnMarkerScenes, "idle", false);
    }

    public void Revive() {
        Explosion.Create(pos.x, pos.y, true);
        // Clearing input, dir and lastDir stops stale input or bump suppression from carrying
        // over, and oldPos = pos means no move is pending.
        this.input = this.dir = this.lastDir = Tile.Dir.NONE;
        oldPos = pos;
        Map.map.occupied[pos] = this;
        Map.map.enemyTargets.Add(this);
        anim.SetScene("down", false);
        renderer.color = Tile.SHOW_COL;
        shadowRender.color = Tile.SHOW_COL;
        depthSorter.lockCol = false;
        deathHide = false;
        Tile.gc.DestroySpriteObj(respawnAnim.renderer, null, true);
        respawnAnim.active = false;
        SoundManager.PlaySound("continue");
        Tile.gc.camControl.Shake(0, 6);
        active = true;
    }

    /// <summary>
    /// Once a direction has been held for more than four turns, this returns true and zeroes
    /// dangerCount. That happens if a switch was just triggered, the tile ahead is in dangerMap, or
    /// the player stands in danger and cannot walk that way. The next UpdateDangerMap then starts
    /// fading markers without waiting.
    /// </summary>
    public bool Stupid() {
        if (keyRepeat > 4) {
            if (justTriggeredSwitch
            || Tile.map.dangerMap.ContainsKey(pos.Dir(input, 1))
            || (Tile.map.dangerMap.ContainsKey(pos) && !CanWalk(input))) {
                dangerCount = 0;
                return true;
            }
        }
        return false;
    }

    public void Equip(Weapon.Type weaponType, int charges = 0, bool flash = true) {
        this.weaponType = weaponType;
        weaponCharges = charges;
        // Weapons with no SLASH entry use the unarmed slash name.
        this.slashString = Weapon.SLASH.ContainsKey(weaponType) ? Weapon.SLASH[weaponType] : Weapon.SLASH[Weapon.Type.NONE];
        Tile.gc.gameUI.SelectWeapon(weaponType, charges, flash);
        if (flash) {
            Tile.gc.gameUI.WeaponPanelFlash();
        }
    }

    public void LoadInput() {
        // While sliding in NORMAL state, input keeps the current direction as long as it stays
        // walkable, ignoring the player's keys.
        if ((Tile.gc.state == GameController.State.NORMAL) && (state == State.SLIDING) && CanWalk(dir)) {
            input = dir;
            return;
        }
        // With no direction to move in NORMAL state, the player dies in place without being
        // hidden; the hammer is exempt.
        if (active && weaponType != Weapon.Type.HAMMER && CanMove() == Tile.Dir.NONE && (Tile.gc.state == GameController.State.NORMAL)) {
            Death(false);
            Tile.gc.camControl.Shake(0, 4);
            return;
        }
        input = Tile.Dir.NONE;
        LoadKeyboard();
        // Keyboard, joystick and swipe are ORed, so any combination of two directions falls to the
        // else branch and is dropped.
        input |= SwipePlate.swipe;
        if (input == Tile.Dir.LEFT || input == Tile.Dir.RIGHT || input == Tile.Dir.UP || input == Tile.Dir.DOWN) {
            // Holding the same key after a NOPE on that direction yields no input until it is
            // released. For example, walking into a wall gives one thud, then silence while the
            // key is held.
            if (keyDown && input == lastDir && lastState == State.NOPE) {
                input = Tile.Dir.NONE;
            }
            keyDown = true;
        } else {
            input = Tile.Dir.NONE;
            keyDown = false;
        }
        // keyRepeat grows while input stays non-NONE across calls, in any direction, and resets to
        // 0 on release along with justTriggeredSwitch.
        if (input != Tile.Dir.NONE && dirRepeat != Tile.Dir.NONE) {
            keyRepeat++;
        } else {
            keyRepeat = 0;
            justTriggeredSwitch = false;
        }
        dirRepeat = input;
    }

    /// <summary>
    /// Adds axis directions and joystick buttons 4 to 7 into input; opposite buttons can both be
    /// set, and LoadInput then rejects the mix.
    /// </summary>
    private void LoadKeyboard() {
        float horizontal = Input.GetAxisRaw("Horizontal");
        float vertical = Input.GetAxisRaw("Vertical");
        if (horizontal != 0f || vertical != 0f) {
            if (horizontal < 0f) {
                input |= Tile.Dir.LEFT;
            }
            if (horizontal > 0f) {
                input |= Tile.Dir.RIGHT;
            }
            if (vertical < 0f) {
                input |= Tile.Dir.DOWN;
            }
            if (vertical > 0f) {
                input |= Tile.Dir.UP;
            }
        }
        if (Input.GetKey(KeyCode.Joystick1Button4)) {
            input |= Tile.Dir.UP;
        }
        if (Input.GetKey(KeyCode.Joystick1Button6)) {
            input |= Tile.Dir.DOWN;
        }
        if (Input.GetKey(KeyCode.Joystick1Button7)) {
            input |= Tile.Dir.LEFT;
        }
        if (Input.GetKey(KeyCode.Joystick1Button5)) {
            input |= Tile.Dir.RIGHT;
        }
    }

    /// <summary>
    /// In NORMAL state while active, it first waits out dangerCount calls. Then every call raises
    /// the alpha of each marker by 0.1 until it reaches 1, taking about ten calls from 0. A marker
    /// counts if its neighbour tile is in dangerMap and its direction is allowed by CanMove(true);
    /// the NONE marker needs no direction check.
    /// </summary>
    public void UpdateDangerMap() {
        Tile.Dir dir = Tile.Dir.NONE;
        Tile.Dir possible = CanMove(true);
        if (Tile.gc.state == GameController.State.NORMAL && active) {
            if (dangerCount > 0) {
                dangerCount--;
                return;
            }
            for (int i = 0; i < Tile.DIRS.Length + 1; i++) {
                dir = Tile.Dir.NONE;
                if (i < Tile.DIRS.Length) {
                    dir = Tile.DIRS[i];
                }
                if (Tile.map.dangerMap.ContainsKey(pos.Dir(dir, 1))) {
                    if (i == Tile.DIRS.Length || (possible & dir) != Tile.Dir.NONE) {
                        if (dangerFade[dir] < 1f) {
                            dangerFade[dir] += DANGER_FADE_STEP;
                            danger[dir].renderer.color = new Color(1f, 1f, 1f, dangerFade[dir]);
                            dangerOutline[dir].renderer.color = danger[dir].renderer.color;
                        }
                    }
                }
            }
            return;
        }
        // In any other state all markers reset to hidden with fade 0. The guard makes this run
        // once until fading starts again.
        if (dangerCount < DANGER_DELAY) {
            dangerCount = DANGER_DELAY;
            for (int i = 0; i < Tile.DIRS.Length + 1; i++) {
                dir = Tile.Dir.NONE;
                if (i < Tile.DIRS.Length) {
                    dir = Tile.DIRS[i];
                }
                danger[dir].renderer.color = Tile.HIDE_COL;
                dangerOutline[dir].renderer.color = Tile.HIDE_COL;
                dangerFade[dir] = 0f;
            }
        }
    }

    /// <summary>
    /// Releases the follower and floats the player away on a balloon. The player's renderer and
    /// anim go to a BalloonGfx in gc.gfxs, and the shadow is destroyed. Afterwards renderer, anim
    /// and shadowRender are null here, so the sprite methods above cannot be used.
    /// </summary>
    public void ExitLevel() {
        if (follower != null) {
            follower.EndFollowing();
        }
        SpriteRenderer spriteRenderer = Tile.gc.CreateSpriteObj(
            Lib.inst.friendBalloon[0],
            ToVector3(Tile.Dir.NONE) + new Vector3(0f, 28f),
            "tile",
            "balloon"
        );
        depthSorter.zPos = FX_Z;
        DepthSorter.last.zPos = FX_Z;
        Anim anim = Tile.map.AddAnim(spriteRenderer, DepthSorter.last, Lib.inst.balloonScenes, "idle", false);
        BalloonGfx gfx = new BalloonGfx(
            renderer,
            spriteRenderer,
            depthSorter,
            anim.depthSorter,
            this.anim,
            anim,
            "exit"
        );
        Tile.gc.gfxs.Add(gfx);
        SoundManager.QueueSound("player_death_shock");
        SoundManager.QueueDelaySound("escape_player", 1f, 30);
        Tile.gc.DestroySpriteObj(shadowRender, shadowDepthSorter, true);
        shadowRender = null;
        renderer = null;
        this.anim = null;
    }
}
