/*
 * A pickup that swaps weapons with the player. Entering it, after paying any price, equips its
 * type and charges and plays an equip animation. The pickup then becomes the player's previous
 * weapon, free, so the two can be swapped back and forth.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Weapon : Purchasable {
	
	public enum Type {
		
		NONE,
		AXE,
		BOW,
		DAGGERS,
		HAMMER,
		SPEAR
		
	}
	
	/// <summary>
	/// Scene name for each type's equip animation; a Sword pickup has type NONE and so uses
	/// "player".
	/// </summary>
	public static Dictionary<Type, string> SLASH = new Dictionary<Type, string>() {
		{Type.NONE, "player"},
		{Type.AXE, "axe"},
		{Type.BOW, "bow"},
		{Type.DAGGERS, "daggers"},
		{Type.HAMMER, "hammer"},
		{Type.SPEAR, "spear"}
	};
		                                                     
	public Type type;
	public int charges;	
	
	public Weapon(string id, int x, int y) : base(id, x, y) {
		
		switch (this.id) {
			
			case "Axe":
				type = Type.AXE;
				break;
			
			case "Bow":
				type = Type.BOW;
				break;
				
			case "Daggers":
				type = Type.DAGGERS;
				break;
		
			case "Hammer":
				type = Type.HAMMER;
				// The hammer is the only type given starting charges.
				charges = 10;
				break;
					
			case "Spear":
				type = Type.SPEAR;
				break;
			
			case "Sword":
				type = Type.NONE;
				break;
		}
	}

	public override void Collect (Tile t, bool entering) {
		
		if (entering && t.id == "Player") {
			
			if (price > 0 && !Purchase())
				return;
			
			// Captured before Equip so the old weapon and its charges can be left on the ground.
			Type currentType = Tile.gc.player.weaponType;
			int currentCharges = Tile.gc.player.weaponCharges;
			Tile.gc.player.Equip(type, charges, true);
			Tile.map.TempAnim(ToVector3(), "equip" + id, Lib.inst.weaponEquipScenes, SLASH[type]);
			SoundManager.QueueSound("weapon-change");
	
			renderer.sprite = GetSprite(currentType);
			price = 0;
			type = currentType;
			charges = currentCharges;
		}
		
	}
	
	public static Sprite GetSprite(Type type) {
		
		switch (type) {
			case Type.AXE: return Lib.inst.axe;
			case Type.BOW: return Lib.inst.bow;
			case Type.DAGGERS: return Lib.inst.daggers;
			case Type.HAMMER: return Lib.inst.hammer;
			case Type.SPEAR: return Lib.inst.spear;
			// NONE, which the sword uses, falls through to the default.
			default: return Lib.inst.sword;
		}
		
	}
	
}
