/*
 * Wraps Steam user stats through a static instance. Start requests the current stats, and both
 * public methods return without effect unless Steam is initialized and achievementsEnabled is set.
 */
using UnityEngine;
using Steamworks;

public class SteamAchievements : MonoBehaviour {

	[HideInInspector]
	public static SteamAchievements instance;

	public bool achievementsEnabled = true;

	void Awake() {
		instance = this;
	}

	void Start() {
		if(SteamManager.Initialized) {
			SteamUserStats.RequestCurrentStats();
		}
	}

	public void SetAchievement(string achievementID) {
		if(!SteamManager.Initialized || !achievementsEnabled) {
			return;
		}
		bool achieved;
		SteamUserStats.GetAchievement(achievementID, out achieved);
		if(!achieved) {
			SteamUserStats.SetAchievement(achievementID);
			SteamUserStats.StoreStats();
		}
	}

	public void IncrementStat(string statName, int by, int max) {
		if(!SteamManager.Initialized || !achievementsEnabled) {
			return;
		}
		int value;
		SteamUserStats.GetStat(statName, out value);
		// Clamps at max: value 8, by 5, max 10 stores 10; at 10 or above nothing is written.
		if(value < max) {
			SteamUserStats.SetStat(statName, System.Math.Min(value + by, max));
			SteamUserStats.StoreStats();
		}
	}
}
