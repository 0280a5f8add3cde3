/*
 * Saves and loads the player's progress, paid flag and settings. Progress and the paid flag go to
 * the backend the FeatureFlags choose (PlayerPrefs when standalone, otherwise the platform's
 * handler, which keeps a purchase itself); settings always go to PlayerPrefs.
 */
using UnityEngine;

/// <summary>
/// Each save or load checks FeatureFlags in one order, STANDALONE, GOOGLE_PLAY, IOS, ELEVATE,
/// STEAM. The first flag that is set picks the backend. With no flag set, level and paid writes do
/// nothing and reads return the caller's default.
/// </summary>
public static class StorageController
{
    // Keys the "language" entries of the level data
    public static string currentLanguage = "English";

    /// <summary>
    /// C# runs this once, before any member is first used. It skips STANDALONE, so a platform flag
    /// set beside it still starts that handler even though level and paid data go to PlayerPrefs.
    /// </summary>
    static StorageController()
    {
        if (FeatureFlags.GOOGLE_PLAY) GooglePlayGamesHandler.Init();
        else if (FeatureFlags.IOS) IosAccountHandler.Init();
        else if (FeatureFlags.ELEVATE) ElevateHandler.Init();
        else if (FeatureFlags.STEAM) SteamHandler.Init();
    }

    public static void PlayerPrefsSetBool(string key, bool value)
    {
        // PlayerPrefs has no bool type, so true is stored as 1 and false as 0.
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    public static bool PlayerPrefsGetBool(string key, bool defaultValue)
    {
        // A missing key returns the default through the same encoding, and any nonzero stored int,
        // such as 2, reads as true.
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
    }

    public static void SetCurrentLevel(int level)
    {
        if (FeatureFlags.STANDALONE) PlayerPrefs.SetInt(GlobalController.LEVEL_KEY, level);
        else if (FeatureFlags.GOOGLE_PLAY) GooglePlayGamesHandler.SetCurrentLevel(level);
        else if (FeatureFlags.IOS) IosAccountHandler.SetCurrentLevel(level);
        else if (FeatureFlags.ELEVATE) ElevateHandler.SetCurrentLevel(level);
        else if (FeatureFlags.STEAM) SteamHandler.SetCurrentLevel(level);
    }

    public static int GetCurrentLevel(int defaultValue)
    {
        // Keeps SetCurrentLevel's flag order so that a read reaches the store the write used; with
        // no flag set, GetCurrentLevel(1) returns 1.
        return FeatureFlags.STANDALONE ? PlayerPrefs.GetInt(GlobalController.LEVEL_KEY, defaultValue)
            : FeatureFlags.GOOGLE_PLAY ? GooglePlayGamesHandler.GetCurrentLevel(defaultValue)
            : FeatureFlags.IOS ? IosAccountHandler.GetCurrentLevel(defaultValue)
            : FeatureFlags.ELEVATE ? ElevateHandler.GetCurrentLevel(defaultValue)
            : FeatureFlags.STEAM ? SteamHandler.GetCurrentLevel(defaultValue)
            : defaultValue;
    }

    public static void SetMaxLevel(int level)
    {
        // Overwrites with no comparison, so passing a level below the stored one lowers the
        // maximum.
        if (FeatureFlags.STANDALONE) PlayerPrefs.SetInt(GlobalController.UNLOCKED_LEVEL_KEY, level);
        else if (FeatureFlags.GOOGLE_PLAY) GooglePlayGamesHandler.SetMaxLevel(level);
        else if (FeatureFlags.IOS) IosAccountHandler.SetMaxLevel(level);
        else if (FeatureFlags.ELEVATE) ElevateHandler.SetMaxLevel(level);
        else if (FeatureFlags.STEAM) SteamHandler.SetMaxLevel(level);
    }

    public static int GetMaxLevel(int defaultValue)
    {
        return FeatureFlags.STANDALONE ? PlayerPrefs.GetInt(GlobalController.UNLOCKED_LEVEL_KEY, defaultValue)
            : FeatureFlags.GOOGLE_PLAY ? GooglePlayGamesHandler.GetMaxLevel(defaultValue)
            : FeatureFlags.IOS ? IosAccountHandler.GetMaxLevel(defaultValue)
            : FeatureFlags.ELEVATE ? ElevateHandler.GetMaxLevel(defaultValue)
            : FeatureFlags.STEAM ? SteamHandler.GetMaxLevel(defaultValue)
            : defaultValue;
    }

    // The platform handlers keep the purchase in their store and report it through GetPaid.
    public static void SetPaid(bool paid)
    {
        // Under any platform flag the argument is ignored, so SetPaid(true) followed by
        // GetPaid(false) returns only what that handler reports.
        if (FeatureFlags.STANDALONE) PlayerPrefsSetBool(GlobalController.PAID_KEY, paid);
    }

    public static bool GetPaid(bool defaultValue)
    {
        // Standalone reads PAID_KEY through PlayerPrefsGetBool, so a flag that was never saved
        // yields defaultValue.
        return FeatureFlags.STANDALONE ? PlayerPrefsGetBool(GlobalController.PAID_KEY, defaultValue)
            : FeatureFlags.GOOGLE_PLAY ? GooglePlayGamesHandler.GetPaid(defaultValue)
            : FeatureFlags.IOS ? IosAccountHandler.GetPaid(defaultValue)
            : FeatureFlags.ELEVATE ? ElevateHandler.GetPaid(defaultValue)
            : FeatureFlags.STEAM ? SteamHandler.GetPaid(defaultValue)
            : defaultValue;
    }
}
