/*
 * An actor added to the enemy list that holds a spawn name on a square and marks no danger. It
 * kills itself at the first turn start where that square is neither occupied nor reserved.
 */
using UnityEngine;
using System.Xml.Serialization;

public class PauseSpawn : Actor {
	public PauseSpawn(int x, int y, string spawn) :
			base("PauseSpawn", x, y, false) {
		spawned = spawn;
		Tile.map.enemyActors.Add(this);
	}

	public override void BeginTurn() {
		if (!Tile.map.occupied.ContainsKey(pos) && !Tile.map.reserved.ContainsKey(pos)) {
			Kill(true);
		}
	}

	public override void SetDanger() {
	}

	public static void Setup(Pos p, string spawn) {
		new PauseSpawn(p.x, p.y, spawn);
	}
}
