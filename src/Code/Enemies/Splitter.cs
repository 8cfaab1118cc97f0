using UnityEngine;

/// <summary>
/// Acts only every other turn. idN is the phase flag: 1 means the attack pose is showing and this
/// turn acts; 0 means this turn only winds up.
/// </summary>
public class Splitter : Actor {
    public Splitter(string id, int x, int y, Prop addProp = 0) : base(id, x, y, true){
        Tile.map.enemyActors.Add(this); //add to list of enemies
        Tile.map.playerTargets.Add(this); //add to list of player targets
        prop |= Prop.MONSTER | Prop.HEAVY;
        if (addProp != 0){
            prop |= addProp;
        }

        var scenes = Lib.inst.splitterScenes;
        if ((prop & Prop.GOLD) != 0){
            scenes = Lib.inst.splitterGoldScenes;
            // Gold splitters carry a coin as their spawned id.
            spawned = "Coin";
        }
        anim = Tile.map.AddAnim(renderer, depthSorter, scenes);
        
        // The pose shown at creation follows the same idN phase that BeginTurn reads.
        if (idN == 1){ //has just spawned
            anim.SetScene("attack");
        }else{
            anim.SetScene("idle");
        }
    }

    public override void BeginTurn(){
        //setup for attack or idle
        if (idN == 1){ //has just spawned
            anim.SetScene("idle");
            idN = 0;
        }else{ //alternate between attack and idle
            anim.SetScene("attack");
            idN = 1;
            // Wind-up turn: the pose changes but there is no move or attack.
            return; //do not chase or move
        }

        // A slide keeps its direction while it can continue. Otherwise a new direction is chosen.
        if (state != State.SLIDING || !CanWalk(dir)) {
            Chase();
        }
        SetTarget(dir);
        SetMove(dir, !CanWalk(dir));

        //attack
        if (target != null && target.team != team){
            // The push variant walks into its target instead of hitting it.
            if ((prop & Prop.PUSH) != 0){ //does not attack, but pushes its target instead
                state = State.WALK;
            }else{
                target.Hit(this);
                AttackAnim(target);
                state = State.ATTACK;
            }
        }else if (pos == oldPos){ //cannot walk (and nothing to attack)
            state = State.NOPE;
        }else{ //valid move position
            state = State.WALK; 
        }

        Tile.map.tiles.TryGetValue(pos, out floor);
    }
    
    public override void Main(){
        base.Main ();
        // A pushed target's Main and EndTurn are run from here so it moves in step with the
        // splitter. The target must be an Actor.
        if ((prop & Prop.PUSH) != 0 && target != null){ //move the target while pushing it
            if (state == State.WALK || state == State.SLIDING){
                (target as Actor).Main();
            }
        }
    }
    
    public override void EndTurn(){
        base.EndTurn (); //set to walk state or slide state
        if ((prop & Prop.PUSH) != 0 && target != null){ //move the target while pushing it
            if (state == State.WALK || state == State.SLIDING){        
                (target as Actor).EndTurn();
            }
        }

        // SLIDING carries over to the next turn. Every other state resets to IDLE.
        if (state != State.SLIDING){
            state = State.IDLE;
        }
    }

    public override void SetDanger(){
        // Danger is shown only in the attack pose, just before an acting turn.
        if (idN == 1){
            base.SetDanger();
        }
    }

    public override void Hit (Tile source, bool fatal = false){
        //split into three pieces
        //then die
        int a = idN == 1 ? 1 : 2;
        for (int i=0; i<DIRS.Length; i++){
            Dir d = DIRS[i];
            // Skips the side the hit came from, so at most DIRS.Length - 1 pieces appear.
            if (d != FLIP_DIR[source.dir]){ //spawn in any direction that isn't the hit direction
                Tile f = null;
                Pos p = pos.Dir(d);
                Tile.map.tiles.TryGetValue(p, out f);
                // Blocked, occupied or reserved sides produce no piece.
                if (f != null && (f.prop & Prop.WALKABLE) != 0 && !Tile.map.occupied.ContainsKey(p) && !Tile.map.reserved.ContainsKey(p)){
                    Tile t = Tile.CreateTile("Slime"+a, p.x, p.y, "entity");
                    t.SetSpawn(); //reserves space and only renders it once two turns pass
                    if (source is Flame){ //don't wake up if hit by flame
                        (t as Actor).state = State.IDLE;
                    }
                }
            }
        }
        SoundManager.QueueDistSound("kill_blob_"+Rng.GetInt1(3), Tile.gc.player.pos.DistTo(pos));
        CreateDebris(Lib.inst.slimeDebris);
        hitKill = true;
        Kill(true);
    }
}
