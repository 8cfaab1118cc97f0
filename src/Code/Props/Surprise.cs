using UnityEngine;

public class Surprise : Tile {
	public string pathData;

	/// <summary>
	/// The tile id is always "Surprise". The given id is kept as the spawn id.
	/// </summary>
	public Surprise(string id, int x, int y):base("Surprise",x,y, "entity"){
		spawned = id;
	}

	public override void ApplyPower(bool power){
		if (power){
			Tile target = null;
			Tile.map.occupied.TryGetValue (pos, out target); //get the enemy that sits on top of the suprise
			if (target != null){
				target.Hit (this, true); //hit enemy
			}
			// The occupant is read again after Kill, so the lookup sees what stands here now, not
			// the enemy hit above.
			Kill(); //suprise tile is killed and does not drop it may later come to life
			
			if (pathData != null){
				Tile.map.occupied.TryGetValue(pos, out target); //get the selected target
				if (target != null){
					switch (target.id){
					case "Snake":
						Snake s = target as Snake;
						s.ParsePath(pathData);
						// Starts at 1 so the head at index 0 is not passed to SetSpawn.
						for (int i=1; i<s.body.Count; i++){
							s.body[i].SetSpawn();
						}
						break;
					}
				}
			}
		}
	}
}
