/*
 * Handler with no payment or saved progress: every getter returns its default, and Init and every
 * setter do nothing.
 */
using UnityEngine;

public class SteamHandler {
	public static void Init() {
	}
	
	public static int GetCurrentLevel(int defaultValue) {
		return defaultValue;
	}

	public static void SetCurrentLevel(int currentLevel) {
	}

	public static int GetMaxLevel(int defaultValue) {
		return defaultValue;
	}

	public static void SetMaxLevel(int maxLevel) {
	}

	public static bool GetPaid(bool defaultValue) {
		return defaultValue;
	}
}
