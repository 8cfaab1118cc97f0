/*
 * Keeps achievement unlock state and two sets of counters as static data, and reports each unlock
 * to GameServices under a per-platform key string. Init must run before Track or Unlock, because
 * it creates the dictionaries they index; InitSession does the same for SessionTrack. Counter
 * names are fixed at init time: only names passed in get entries, so Track or SessionTrack on any
 * other name throws KeyNotFoundException. Running totals survive restarts through PlayerPrefs,
 * while session counts and the unlocked set live only in memory.
 */
using System.Collections.Generic;

using UnityEngine;
using System;

public class Achievements{

	public enum ID{ GRADUATE, ROCKYS, FACTORY, GRAVEYARD, HUNTER, SLAYER, RICH, ICKY, MORBID, BACON, KING, CASTLE, REANIMATOR };

	/// <summary>
	/// Lookup used on Android; every ID value has an entry here and in iosIds.
	/// </summary>
	public static Dictionary<ID, string> googleIds = new Dictionary<ID, string>{ 
		{ ID.GRADUATE,  "GOOGLE_ACHIEVEMENT_ID_GRADUATE" },
		{ ID.ROCKYS,  	"GOOGLE_ACHIEVEMENT_ID_ROCKYS" },
		{ ID.FACTORY,  	"GOOGLE_ACHIEVEMENT_ID_FACTORY" },
		{ ID.GRAVEYARD,	"GOOGLE_ACHIEVEMENT_ID_GRAVEYARD" },
		{ ID.HUNTER,  	"GOOGLE_ACHIEVEMENT_ID_HUNTER" },
		{ ID.SLAYER,  	"GOOGLE_ACHIEVEMENT_ID_SLAYER" },
		{ ID.RICH,  	"GOOGLE_ACHIEVEMENT_ID_RICH" },
		{ ID.ICKY,  	"GOOGLE_ACHIEVEMENT_ID_ICKY" },
		{ ID.MORBID,  	"GOOGLE_ACHIEVEMENT_ID_MORBID" },
		{ ID.BACON,  	"GOOGLE_ACHIEVEMENT_ID_BACON" },
		{ ID.KING,  	"GOOGLE_ACHIEVEMENT_ID_KING" },
		{ ID.CASTLE,  	"GOOGLE_ACHIEVEMENT_ID_CASTLE" },
		{ ID.REANIMATOR,"GOOGLE_ACHIEVEMENT_ID_REANIMATOR" }
	};

	public static Dictionary<ID, string> iosIds = new Dictionary<ID, string>{ 
		{ ID.GRADUATE,  "IOS_ACHIEVEMENT_ID_GRADUATE" },
		{ ID.ROCKYS,  	"IOS_ACHIEVEMENT_ID_ROCKYS" },
		{ ID.FACTORY,  	"IOS_ACHIEVEMENT_ID_FACTORY" },
		{ ID.GRAVEYARD,	"IOS_ACHIEVEMENT_ID_GRAVEYARD" },
		{ ID.HUNTER,  	"IOS_ACHIEVEMENT_ID_HUNTER" },
		{ ID.SLAYER,  	"IOS_ACHIEVEMENT_ID_SLAYER" },
		{ ID.RICH,  	"IOS_ACHIEVEMENT_ID_RICH" },
		{ ID.ICKY,  	"IOS_ACHIEVEMENT_ID_ICKY" },
		{ ID.MORBID,  	"IOS_ACHIEVEMENT_ID_MORBID" },
		{ ID.BACON,  	"IOS_ACHIEVEMENT_ID_BACON" },
		{ ID.KING,  	"IOS_ACHIEVEMENT_ID_KING" },
		{ ID.CASTLE,  	"IOS_ACHIEVEMENT_ID_CASTLE" },
		{ ID.REANIMATOR,	"IOS_ACHIEVEMENT_ID_REANIMATOR" }
	};

	/// <summary>
	/// Only stops the same ID from being reported twice; it is not persisted, so each Init lets
	/// every achievement be reported again.
	/// </summary>
	public static Dictionary<ID, bool> unlocked;

	//--------------------------
	// Session tracking stuff
	//--------------------------
	public static Dictionary<string, int> tracking;
	public static Dictionary<string, int> trackingSession;

	public static string ENEMIES = "enemies";
	public static string COINS = "coins";
	public static string SLIMES = "slimes";
	public static string SKULLS = "skulls";
	public static string PIGS = "pigs";

	//--------------------------
	// Init. Setup defaults
	//--------------------------
	public static void Init(string[] trackingNames = null){

		// reset achievements

		unlocked = new Dictionary<ID, bool>();
		tracking = new Dictionary<string, int>();

		if(trackingNames != null)
		{
			for (int i = 0; i < trackingNames.Length; i++) {

				// Loads the stored total, defaulting to 0; a name listed twice just reloads the
				// same key.
				tracking[trackingNames[i]] = PlayerPrefs.GetInt("tracking_"+trackingNames[i], 0);
			}
		}
	}

	//--------------------------
	// Init for session. Called each time we start a new level
	//--------------------------
	public static void InitSession(string[] trackingNames = null){
	
		// reset tracking
		trackingSession = new Dictionary<string, int>();

		if(trackingNames != null)
		{
			for (int i = 0; i < trackingNames.Length; i++) {

				trackingSession[trackingNames[i]] = 0;
			}
		}
	}

	//--------------------------
	// Track a kill or something
	//--------------------------
	public static int Track(string name){

		// Example: if tracking_coins held 4, Track(COINS) makes it 5 and writes 5 back straight
		// away.
		tracking[name]++;

		PlayerPrefs.SetInt("tracking_"+name, tracking[name]);

		return tracking[name];
	}

	public static int SessionTrack(string name){

		trackingSession[name]++;

		return trackingSession[name];
	}

	//--------------------------
	// Unlock an achievement
	//--------------------------
	public static void Unlock(ID id){

		// The ID is marked before reporting, so a report that throws below is not retried in this
		// run.
		if(unlocked.ContainsKey(id)) return;

		unlocked[id] = true;

		string _id = string.Empty;

		// Every platform other than ANDROID takes the iOS key.
		if(InitGame.platform == InitGame.Platform.ANDROID)
		{
			if(googleIds.ContainsKey(id))
				_id = googleIds[id];
			else
				_id = "NOT YET IMPLEMENTED";
		}
		else if(iosIds.ContainsKey(id))
			_id = iosIds[id];
		else
			_id = "NOT YET IMPLEMENTED";

		Debug.Log("Achievement! "+id);

		try{

			GameServices.ReportAchievement(_id);

		} catch(Exception e) { Debug.Log(e.ToString()); }
	}

}
