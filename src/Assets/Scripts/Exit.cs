/// <summary>
/// When the player steps onto this cell, it sets Map.firstPlay, makes the player leave the level
/// and calls Win.
/// </summary>
public class Exit : Tile {
	public Exit(string id, int x, int y) : 
		base(id, x, y, "entity") {
		map.AddStepTrigger(pos, StepTrigger);
	}

	public void StepTrigger(Tile t, bool entering) {
		if (entering && t == gc.player) {
			Map.firstPlay = true;
			gc.player.ExitLevel();
			gc.Win();
		}
	}
}
