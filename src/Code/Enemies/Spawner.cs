using UnityEngine;

/// <summary>
/// Counts down once per turn, shows a warning on the turn before spawning, then creates the tile
/// named by spawned on the free neighbour closest to the player.
/// </summary>
public class Spawner : Actor {
    public int count; //countdown to spawn
    public int delay; //period between spawns
    string iconStr;
    Anim signAnim;
    Anim iconAnim;
    SpriteRenderer signRender;
    DepthSorter signDepthSorter;
    SpriteRenderer iconRender;
    DepthSorter iconDepthSorter;

    //initialize variables
    public Spawner(string id, int x, int y):base(id, x, y, true){
        // Sets both delay and count, so the first spawn comes on the fourth BeginTurn, with the
        // warning on the third.
        SetDelay(4);
        Tile.map.enemyActors.Add(this); //add to list of enemies
        Tile.map.playerTargets.Add(this); //add to list of player targets
        prop |= Tile.Prop.MONSTER;

        //add renders and animations
        anim = Tile.map.AddAnim(renderer, depthSorter, Lib.inst.spawnerScenes, "idle");

        //create spawner icon
        iconRender = Tile.gc.CreateSpriteObj(Lib.inst.blank, ToVector3(Dir.NONE)+new Vector3(8,0), "tile", "spawnerIcon");
        // DepthSorter.last is the sorter of the sprite just created, so it must be read straight
        // after CreateSpriteObj.
        iconDepthSorter = DepthSorter.last;
        // Icon and sign use slightly different depths so the two overlays never share a depth.
        iconDepthSorter.zPos = 15.69f;
        iconAnim = Tile.map.AddAnim(iconRender, iconDepthSorter, Lib.inst.spawnerIconScenes, "hidden");
        
        //create spawner sign
        signRender = Tile.gc.CreateSpriteObj(Lib.inst.blank, ToVector3(Dir.NONE), "tile", "spawnerSign");
        signDepthSorter = DepthSorter.last;
        signDepthSorter.zPos = 15.68f;
        signAnim = Tile.map.AddAnim(signRender, signDepthSorter, Lib.inst.spawnerSignScenes, "hidden");
    }

    public void SetDelay(int value){
        delay = value; count = value;
    }

    public override void SetSpawned (string name){
        base.SetSpawned (name);
        // iconStr is used as a suffix of the icon's warning scene name.
        iconStr = PrefixAndNumber(name, out idN);
    }

    /// <summary>
    /// Left empty, so the base danger marking is not applied.
    /// </summary>
    public override void SetDanger(){
        //dangerous to player
    }

    public override void BeginTurn(){
        count--;
        // With delay 4, count goes 3, 2, 1 (warning), 0 (spawn, reset to 4). With delay 1 count
        // hits 0 every turn and the warning never shows.
        if (count == 1){ //spawn incoming
            iconAnim.SetScene("in"+iconStr);
            signAnim.SetScene("in");
        }else if (count == 0){ //spawn
            // Chase leaves dir as NONE when no neighbour is free. Nothing spawns then, but the
            // warning still closes and the countdown restarts.
            Chase();
            // Kill clears spawned, so a killed spawner creates nothing.
            if (dir != Dir.NONE && spawned != string.Empty && spawned != null){
                Pos p = pos.Dir(dir);
                //create an enemy
                Tile t = Tile.CreateTile(spawned, p.x, p.y, "entity");
                t.SetSpawn();
                anim.SetScene("create"); 
            }
            iconAnim.SetScene("out");
            signAnim.SetScene("out");
            count = delay;
        }
    }

    public override void EndTurn(){
        base.EndTurn ();
        state = State.IDLE;
    }

    //chase the player
    public override void Chase () {
        int minDist = int.MaxValue; //minimum distance found
        Dir option = Dir.NONE; //best direction found
        
        for (int i=0; i<DIRS.Length; i++){
            Tile f = null;
            // The start index rotates with turnCount. Among equally close neighbours, the one
            // checked first wins, so the choice changes from turn to turn.
            Dir d = DIRS[(Tile.gc.turnCount + i) % DIRS.Length];
            
            //check to see if the spot is not out of bounds
            Pos p = pos.Dir(d);
            Tile.map.tiles.TryGetValue(p, out f);
            
            //make sure spot is present, within walk range, not reserved, and not occupied
            if (f != null && Tile.map.walkDist.ContainsKey(p) && !Tile.map.reserved.ContainsKey(p) && !Tile.map.occupied.ContainsKey(p)){
                int d2 = p.DistTo(Tile.gc.player.pos);
                // On an equal distance, the direction already faced is kept.
                if (d2 < minDist || (d2 == minDist && d == dir)){ //looking for minimum distance, or direction already faced (for tie-breaking)
                    minDist = d2; option = d;
                }
            }
            
        }
        
        dir = option;
    }

    public override void Hit (Tile source, bool fatal = false){
        CreateDebris(Lib.inst.spawnerDebris);
        SoundManager.QueueDistSound("brain_death", Tile.gc.player.pos.DistTo(pos));
        hitKill = true;
        Kill (true);
    }

    public override void Kill (bool pool = true){
        // Clears the spawn id and frees this position's reservation before the overlays are
        // removed.
        spawned = null;
        Tile.map.reserved.Remove(pos);

        Tile.gc.DestroySpriteObj(iconRender, iconDepthSorter, pool);
        Tile.gc.DestroySpriteObj(signRender, signDepthSorter, pool);
        // The overlay animations are switched off along with their sprites.
        iconAnim.active = false; signAnim.active = false;
        
        base.Kill (pool);
    }
}
