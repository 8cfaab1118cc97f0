using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Step triggers only set covered. CheckCovered turns covered into state and power changes. A
/// master's targets are powered only while all its slaves are powered.
/// </summary>
public class Switch : Tile {
    public enum Mode {SOFT, HARD, KILL, TOGGLE, TIMER, AREA};
    public enum State {UP, DOWN};
    public State state;
    public bool power;
    public Mode mode;
    public int count; // current number of turns until automatic activation
    public int delay; // amount of time required before automatic activation
    public bool covered;
    public bool silent;

    public List<Tile> targets;

    public Switch master;
    public List<Switch> slaves;

    //AREA SWITCH FIELDS-------------
    public Dictionary<Pos, Map.StepTrigger> triggers;
    //-------------------------------


    //new switch with id and position
    public Switch(string id, int x, int y) : base (id, x,y, "entity"){
        state = State.UP;
        power = false;
                
        //special traits of different switch types
        switch (id) {
        case "SoftSwitch":
            mode = Mode.SOFT;
            anim = Tile.map.AddAnim (renderer, depthSorter, Lib.inst.softSwitchScenes);
            anim.SetScene("up");
            break;
        case "HardSwitch":
            mode = Mode.HARD;
            anim = Tile.map.AddAnim (renderer, depthSorter, Lib.inst.hardSwitchScenes);
            anim.SetScene("up");
            break;
        case "SecretSwitch":
            mode = Mode.HARD;
            silent = true;
            break;
        case "KillSwitch":
            mode = Mode.KILL;
            silent = true;
            targets = new List<Tile>();
            // A kill switch gets no step trigger, no animation and no coverable entry, so its
            // targets list must be made here.
            return; //no step trigger or animation
        case "AreaSwitch":
            mode = Mode.AREA;
            silent = true;
            targets = new List<Tile>();
            // The trigger map starts with this switch's own position. Activate removes every
            // trigger in it.
            triggers = new Dictionary<Pos, Map.StepTrigger>() {{pos, StepTrigger}};
            break;
        default:
            anim.SetScene("up");
            break;
        }

        //set up step trigger
        Tile.map.AddStepTrigger (pos, StepTrigger);
        
        //init target list
        targets = new List<Tile>();

        //all switches can be covered by blocks
        Tile.map.coverable.Add (this);
    }

    public void StepTrigger(Tile t, bool entering){
        // Area and secret switches react only to the player.
        if (id == "AreaSwitch" || id == "SecretSwitch") { //only activated by player
            if (t == Tile.gc.player) {
                covered = entering;
            }
        }else if (id == "SoftSwitch" || (t.team == Tile.Team.PLAYER && !t.prop.HasFlag(Prop.COLLECTIBLE))){ //activated by any player presence
            covered = entering;
        }
    }

    //add a step trigger for this switch at another position
    public void AddTrigger(Pos p){
        Tile.map.AddStepTrigger(p, StepTrigger);
    }

    //cover the switch and check it right away
    public void Trigger(){
        covered = true;
        CheckCovered();
    }

    //activate or deactivate slightly after being stepped on or off
    public override void CheckCovered(){
        // On the first covered check with the group powered, the camera shows the targets first.
        // lookAt is cleared so the CheckCovered callback then takes the activation branch.
        if (covered && lookAt && GroupPowered(true)){
            List<Tile> camTargets = targets;
            // A slave without targets of its own shows its master's targets.
            if (targets.Count == 0 && master != null){ //enslaved switch, follow connections to master target to revel everything that the switch is connected to
                camTargets = master.targets;
            }
            //hide the player graphic in case they are standing on the switch and the camera is looking at it
            if (Tile.gc.player.gfx != null && Tile.gc.player.gfx.active) {
                Tile.gc.player.gfx.active = false;
            }
            //look at the switch's targets
            Tile.gc.camControl.LookAt(camTargets, CheckCovered);
            lookAt = false;
        }else{
            if (covered) { //activate
                // Acts only on the up-to-down change, so staying on the switch does not activate
                // it again.
                if (state != State.DOWN) { //was up
                    state = State.DOWN;
                    
                    switch (mode) {
                        case Mode.TOGGLE :
                            if (power) {
                                Deactivate ();
                            } else {
                                Activate ();
                            }
                            break;
                        case Mode.TIMER :
                            // Covering a running timer only restarts count. With delay 3 and the
                            // switch uncovered, count goes 3, 2, 1, 0, and it deactivates at 0.
                            if (count == 0) { //was not counting (otherwise just extend the count)
                                Activate ();
                            }
                            count = delay;
                            break;
                        default :
                            Activate ();
                            break;
                    }
                } 
            } else {//deactivate
                if (state != State.UP) { //was down
                    state = State.UP;
				    
                    // Hard switches stay powered, and toggles flip only when pressed.
                    if (mode == Mode.SOFT){ //only deactivates in soft mode
                        Deactivate ();
                    }
				
                    UpdateAnim ();
                }
			
                if (mode == Mode.TIMER && count > 0) { //hasn't deactivated yet
                    count--;
                    if (count == 0){ //hasn't been overridden by being covered
                        Deactivate ();
                    }
                }    
                
            }
        }
    }

    //sets up animation based on power
    public void UpdateAnim(){
        if (anim == null) {
            return;
        }
        switch (mode) {
        case Mode.SOFT:
            // Soft switches share the hard switch's up and down animation.
            goto case Mode.HARD;
        case Mode.HARD : //fancy animations for a complex switch
            switch(state) {
            case State.UP :
                anim.SetScene("up");
                break;
            case State.DOWN :
                anim.SetScene("down");
                break;
            }
            break;

        case Mode.TOGGLE : //simple animations for toggle switches
            if (power) {
                anim.SetScene("down");
            }else{
                anim.SetScene("up");
            }
            break;
        }
    }
    
    //turn power on, update animation
    public void Activate () {
        power = true;

        // One-shot: removes only the trigger at its own position, not triggers added through
        // AddTrigger.
        if (mode == Mode.HARD){ //disable switch forever
            Tile.gc.player.justTriggeredSwitch = true;
            active = false; //stop checking it
            Tile.map.RemoveStepTrigger (pos, StepTrigger);
        }else if (mode == Mode.AREA){ //disable all area switch targets forever
            active = false; //stop checking this switch
            List<Pos> swits = triggers.Keys.ToList();
            foreach (Pos p in swits){ //disable all the switches
                Tile.map.RemoveStepTrigger(p, triggers[p]);
            }
        }
        //check for groups and power targets
        if (SlaveCheck ()){
            ApplyPowerState ();
        }

        // A slave's activation can complete its master's group, so the master re-applies its
        // power.
        if (master != null && master.SlaveCheck () && master.power){
            master.ApplyPowerState ();
        }
        
        UpdateAnim ();

        if (!silent){
            SoundManager.QueueDistSound("switch_press",Tile.gc.player.pos.DistTo(pos));
        }
    }

    //when the power state should be considered for each target (simply true if power = true, but can be specified to be in other states)
    public void ApplyPowerState(bool forcePowerOff = false){
        // forcePowerOff sends false to the targets without changing power.
        bool p = power && !forcePowerOff;
        for (int i = 0; i<targets.Count; i++) {
            targets[i].ApplyPower (p);
        }
    }

    //turn power off update animation
    public void Deactivate () {
        // Must run before power is cleared. Afterwards master.SlaveCheck would fail and the
        // master's targets would stay powered.
        if (master != null && master.SlaveCheck () && master.power){
            master.ApplyPowerState (true);
        }

        power = false;

        if (SlaveCheck ()){
            ApplyPowerState ();
        }

        UpdateAnim ();

        if (!silent){
            SoundManager.QueueDistSound("switch_press",Tile.gc.player.pos.DistTo(pos));
        }
    }

    //assign another switch as a master
    public void Enslave (Switch master) {
        this.master = master;
        if (master.slaves != null) {
            // Calling Enslave twice adds the switch to slaves twice.
            master.slaves.Add (this);
        } else {
            master.slaves = new List<Switch>{this};
        }

        // lookAt spreads across the whole group, so any member shows the full group's targets.
        if (master.lookAt) { //camera should look at the master target so the whole group is targeted
            lookAt = true;
        } else if (lookAt){ //non-master switches considerations for looking at group targets if a enslaved switch is lookAt
            master.lookAt = true;
            if (master.slaves != null){
                master.slaves.ForEach(s => s.lookAt = true);
            }
        }
    }


    //check to see if all slaves are powered
    public bool SlaveCheck() {
        if (slaves == null){
            return true;
        }else{
            foreach (Switch s in slaves) {
                if (!s.power) {
                    return false;
                }
            }
            return true;
        }
    }

    //determine whether all related targets are powered or being powered in current action
    public bool GroupPowered(bool activating){
        if (power || activating){ //a targetted switch has power or is being powered
            if (master != null){ //current switch is slave
                if (master.power){ //master is powered
                    foreach (Switch s in master.slaves){
                        // An activating switch counts itself as powered.
                        if (activating && s == this){
                            continue; //current switch is activating, so it will count as powered
                        }else if (!s.power){
                            return false; //some target slave is not powered
                        }
                    }
                }else{
                    return false; //master isn't powered, can't be group powered
                }
            }else if (slaves != null){ //current switch is master check slaves
                foreach (Switch s in slaves) {
                    if (!s.power) {
                        return false;
                    }
                }
            }
            return true; //conditions have been met
        }
        return false; //nothing is being powered to look at it
    }
}
