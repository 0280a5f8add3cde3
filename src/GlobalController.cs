/*
 * Holds saved progress and settings as static fields shared across scenes. Awake loads them from
 * StorageController and PlayerPrefs, and each change is written back as it is made. Awake also
 * parses the level data JSON, which GetLevelInfo and the text lookups depend on, so it must run
 * before them. Scene changes go through HandleLevelStart, which records the current and furthest
 * level, and through LoadLevel or LoadSceneManual. HandleLevelEnd and ShowReviewPrompt share a
 * counter that decides when a review prompt appears, and the component survives scene loads.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;

public class GlobalController : MonoBehaviour
{
    static GlobalController _instance;

    private const byte QUALITY_SCORE_THRESHOLD = 4;
    /// <summary>
    /// Highest build index that the cutscene-skipping loops here and in GameController may advance
    /// to.
    /// </summary>
    public const byte MAX_LEVEL_INDEX = 57;
    /// <summary>
    /// Finished levels counted by reviewCounter before the first review prompt;
    /// LEVELS_PER_REVIEW_REQUEST applies between later ones.
    /// </summary>
    public const byte FIRST_REVIEW_REQUEST_LEVEL = 23;
    public const byte LEVELS_PER_REVIEW_REQUEST = 25;
    public const byte PAYWALL_LEVEL = 14;

    private const string PRELUDE = "Prelude";
    private const string CHAPTER = "Chapter";

    private static JsonLoader.GameData gameData;

    /// <summary>
    /// Position of a build index within the level data: the world, the localized world and level
    /// names, the level's index within its world, and the world's offset.
    /// </summary>
    public struct LevelInfo
    {
        public string worldName;
        public byte worldNumber;
        public string levelName;
        public int levelNum;
        public bool isCutscene;
        public byte offset;

        public LevelInfo(string wName, byte wNum, string lName, int lNum, bool cutscene = false, byte o = 0)
        {
            worldName = wName;
            worldNumber = wNum;
            levelName = lName;
            levelNum = lNum;
            isCutscene = cutscene;
            offset = o;
        }
    }

    private static int VERSION = 2;
    public static string LEVEL_KEY = "Level";
    public static string UNLOCKED_LEVEL_KEY = "UnlockedLevel";
    public static string PAID_KEY = "PaidKey";
    private static string MUSIC_ENABLED_KEY = "MusicEnabled";
    private static string SFX_ENABLED_KEY = "SFXEnabled";
    private static string PERFORMANCE_MODE_KEY = "PerformanceMode";
    private static string PERFORMANCE_MODE_MANUAL_KEY = "PerformanceModeManual";
    private static string SKIP_CUTSCENES_KEY = "SkipCutscenes";
    private static string VERSION_KEY = "Version";
    private static string EXITED_GRACEFULLY_KEY = "ExitedGracefully";
    private static string REQUESTED_REVIEW_KEY = "RequestedReview";
    private static string GOT_REVIEW_KEY = "GotReview";
    private static string REVIEW_COUNTER_KEY = "ReviewCounter";

    /// <summary>
    /// Used for both the current and the furthest level when nothing is saved.
    /// </summary>
    public static int DEFAULT_LEVEL = 2;
    public static bool DEFAULT_PAID = false;
    private static bool DEFAULT_MUSIC_ENABLED = true;
    private static bool DEFAULT_SFX_ENABLED = true;
    private static bool DEFAULT_PERFORMANCE_MODE = false;
    private static bool DEFAULT_PERFORMANCE_MODE_MANUAL = false;
    private static bool DEFAULT_SKIP_CUTSCENES = false;
    private static bool DEFAULT_EXITED_GRACEFULLY = true;
    private static bool DEFAULT_REQUESTED_REVIEW = false;
    private static bool DEFAULT_GOT_REVIEW = false;
    private static int DEFAULT_REVIEW_COUNTER = 0;

    // Stuff that matters for the player
    public static int version = VERSION;
    public static int currentLevel = DEFAULT_LEVEL;
    public static int maxLevel = DEFAULT_LEVEL;

    // Stuff that also matters for the player
    public static bool paid;

    public static bool exitedGracefully = DEFAULT_EXITED_GRACEFULLY;

    public static bool musicEnabled = DEFAULT_MUSIC_ENABLED;
    public static bool sfxEnabled = DEFAULT_SFX_ENABLED;

    public static bool performanceMode = DEFAULT_PERFORMANCE_MODE;
    public static bool performanceModeManual = DEFAULT_PERFORMANCE_MODE_MANUAL;

    public static bool skipCutscenes = DEFAULT_SKIP_CUTSCENES;

    public static bool requestedReview = DEFAULT_REQUESTED_REVIEW;
    public static bool gotReview = DEFAULT_GOT_REVIEW;
    public static int reviewCounter = DEFAULT_REVIEW_COUNTER;

    /// <summary>
    /// Build indices of loading scenes in ascending order; LoadLevel loads the highest one not
    /// above the target level.
    /// </summary>
    private static byte[] loadingSceneIndices = new byte[] { 1, 6, 14, 21, 29, 36, 43, 50 };

    public static byte TARGET_FRAME_RATE = 30;

    public static byte currentWorld = 0;		// world handling
    public static byte unlockedWorld = 0;

    /// <summary>
    /// Only ever 0 or 1, kept in step with the enabled flags and used as a volume multiplier, as
    /// FXMachine does with sfxVolume.
    /// </summary>
    public static byte musicVolume = 1;
    public static byte sfxVolume = 1;

    public static string language = "English";

    public TextAsset levelDataJson;

    // UI interface for accessing some of those key functions
    public void LoadLevelInstance()
    {
        LoadLevel();
    }

    public Purchaser purchaser;

    /// <summary>
    /// Saves the pause flag as the graceful-exit flag: pausing writes true and resuming writes
    /// false. A run that ends in the foreground without OnApplicationQuit therefore leaves false
    /// for the next Awake to read.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        StorageController.PlayerPrefsSetBool(EXITED_GRACEFULLY_KEY, paused);
    }

    private void OnApplicationQuit()
    {
        // A regular quit counts as a graceful exit
        StorageController.PlayerPrefsSetBool(EXITED_GRACEFULLY_KEY, true);

        // Clear the sleep timeout
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }
    
    private bool HasUserPaid()
    {
        return paid;
    }

    /// <summary>
    /// Updates the static flag and persists it through StorageController.
    /// </summary>
    public static void SetPaid(bool paidArg)
    {
        paid = paidArg;
        StorageController.SetPaid(paid);
    }

    /// <summary>
    /// Loads the given build index at once, with no loading scene.
    /// </summary>
    public static void LoadSceneManual(int sceneIndex)
    {
        bool purchasedPaid = _instance.HasUserPaid();

        Debug.Log("GLobal controller load scene " + sceneIndex);

        SceneManager.LoadScene(sceneIndex);
    }

    /// <summary>
    /// A non-negative index becomes the current level, and the world and in-world numbers are
    /// updated first; -1 keeps currentLevel. The loop then walks loadingSceneIndices from the end
    /// and loads the first entry at or below currentLevel. For 17 it passes 50, 43, 36, 29 and 21
    /// and loads 14. Below 1, no scene is loaded.
    /// </summary>
    public static void LoadLevel(int sceneIndex = -1)
    {
        if (sceneIndex >= 0)
        {
            currentLevel = sceneIndex;
            
            LevelInfo currentLevelInfo = GlobalController.GetLevelInfo(currentLevel);
            currentWorld = currentLevelInfo.worldNumber;
            currentLevelNumberWithinWorld = currentLevelInfo.levelNum;
        }

        bool purchasedPaid = _instance.HasUserPaid();

        for (byte i = (byte)loadingSceneIndices.Length; i > 0; --i)
        {
            if(currentLevel >= loadingSceneIndices[i - 1])
            {
                SceneManager.LoadScene(loadingSceneIndices[i - 1]);
                break;
            }
        }
    }

    /// <summary>
    /// Records the active scene as current and saves it, then raises maxLevel if this level is
    /// further. Next it steps maxLevel past cutscene entries, up to MAX_LEVEL_INDEX, so the
    /// unlocked world and level point at a playable level before maxLevel is saved.
    /// </summary>
    public static void HandleLevelStart()
    {
        if (!_instance)
        {
            return;
        }

        currentLevel = SceneManager.GetActiveScene().buildIndex;
        LevelInfo currentLevelInfo = GlobalController.GetLevelInfo(currentLevel);
        currentWorld = currentLevelInfo.worldNumber;
        currentLevelNumberWithinWorld = currentLevelInfo.levelNum;

        StorageController.SetCurrentLevel(currentLevel);
        
        maxLevel = Mathf.Max(maxLevel, currentLevel);

        LevelInfo maxLevelInfo = GlobalController.GetLevelInfo(maxLevel);
        while(maxLevelInfo.isCutscene && maxLevel < MAX_LEVEL_INDEX)
        {
            // We want to advance any max level cutscenes at the start of a level too
            maxLevel++;
            maxLevelInfo = GlobalController.GetLevelInfo(maxLevel);
        }

        unlockedWorld = maxLevelInfo.worldNumber;
        unlockedLevelNumberWithinWorld = maxLevelInfo.levelNum;

        StorageController.SetMaxLevel(maxLevel);
    }

    public static int currentLevelNumberWithinWorld;
    public static int unlockedLevelNumberWithinWorld;

    /// <summary>
    /// Counts finished levels for ShowReviewPrompt and saves the count.
    /// </summary>
    public static void HandleLevelEnd()
    {
        if (!_instance)
        {
            return;
        }

        reviewCounter++;
        PlayerPrefs.SetInt(REVIEW_COUNTER_KEY, reviewCounter);
    }

    public static void SetDefaultLevelToLevelSelect()
    {
        StorageController.SetCurrentLevel(uiController.LEVEL_SELECT_IDX);
    }

    public static void ToggleMusic()
    {
        musicEnabled = !musicEnabled;
        musicVolume = (byte)(musicEnabled ? 1 : 0);
        StorageController.PlayerPrefsSetBool(MUSIC_ENABLED_KEY, musicEnabled);
    }

    public static void ToggleSFX()
    {
        sfxEnabled = !sfxEnabled;
        sfxVolume = (byte)(sfxEnabled ? 1 : 0);
        StorageController.PlayerPrefsSetBool(SFX_ENABLED_KEY, sfxEnabled);
    }

    /// <summary>
    /// Has no effect once the user has chosen a mode through TogglePerformanceManual, which sets
    /// the manual flag to true for good.
    /// </summary>
    public static void SetPerformanceAuto(bool pm)
    {
        if (!performanceModeManual)
        {
            performanceMode = pm;
            StorageController.PlayerPrefsSetBool(PERFORMANCE_MODE_KEY, pm);
        }
    }

    public static void TogglePerformanceManual()
    {
        performanceMode = !performanceMode;
        StorageController.PlayerPrefsSetBool(PERFORMANCE_MODE_KEY, performanceMode);
        StorageController.PlayerPrefsSetBool(PERFORMANCE_MODE_MANUAL_KEY, true);
    }

    public static void ToggleAutoSkipCutscenes()
    {
        skipCutscenes = !skipCutscenes;
        StorageController.PlayerPrefsSetBool(SKIP_CUTSCENES_KEY, skipCutscenes);
    }

    /// <summary>
    /// Maps a build index to its world and level. One is taken off first, then one more before each
    /// world for its preceding cutscene, and each world's level count is subtracted until the index
    /// fits. With a first world of 4 levels, index 2 becomes 1, then 0, which is world 0, level 0.
    /// Index 1 reaches -1, a cutscene. Index 6 becomes 5 and then 4, which is past world 0 and
    /// leaves 0, then -1 in world 1, also a cutscene. Past the data, a default LevelInfo is
    /// returned.
    /// </summary>
    public static LevelInfo GetLevelInfo(int levelNum)
    {
        levelNum--;

        for (byte i = 0; i < gameData.levelData.Length; ++i)
        {
            // Each world is preceded by one cutscene index
            levelNum--;

            if (levelNum >= gameData.levelData[i].levelNames.Length)
            {
                levelNum -= gameData.levelData[i].levelNames.Length;
            }
            else
            {
                bool lastLevelOfWorld = (gameData.levelData[i].offset == 1 && levelNum == 0) || levelNum == gameData.levelData[i].levelNames.Length - 1 || (i == 7 && levelNum == 5);

                // negative levelNum indicates a cutscene
                if (levelNum < 0)
                {
                    return new LevelInfo() { isCutscene = true };
                }

                return new LevelInfo(gameData.levelData[i].worldNameDict[language], i, gameData.levelData[i].levelNameDicts[levelNum][language], levelNum, lastLevelOfWorld, gameData.levelData[i].offset);
            }
        }

        return new LevelInfo();
    }

    /// <summary>
    /// Picks a random tip in the current language; the int overload of Random.Range excludes its
    /// upper bound, so the index stays in range for a non-empty list.
    /// </summary>
    public static string GetLoadingTip()
    {
        byte i = (byte)Random.Range(0, gameData.loadingTipDicts.Length);
        return gameData.loadingTipDicts[i][language];
    }

    public static string GetWorldName(int worldNum)
    {
        return gameData.levelData[worldNum].worldNameDict[language];
    }

    /// <summary>
    /// World 0 gets the prelude text; any other world gets the chapter text followed by a space and
    /// the world number, such as the chapter word plus " 3".
    /// </summary>
    public static string GetWorldSubtitle(int worldNum)
    {
        if (worldNum == 0)
        {
            return gameData.additionalTextDicts[PRELUDE][language];
        }
        else
        {
            return (gameData.additionalTextDicts[CHAPTER][language] + " " + worldNum);
        }
    }

    public static string GetAdditionalText(string textKey)
    {
        return gameData.additionalTextDicts[textKey][language];
    }
    
    private static bool DetermineDefaultQualitySettings()
    {
        return true;
    }

    /// <summary>
    /// Does nothing when the feature flag is off or a review was given. The first prompt needs 23
    /// finished levels and later ones need 25. Showing a prompt marks the request, resets the
    /// counter to 0 and saves both.
    /// </summary>
    public static void ShowReviewPrompt()
    {
        if (!FeatureFlags.REVIEW_REQUEST || gotReview)
        {
            return;
        }

        if (reviewCounter >= (requestedReview ? LEVELS_PER_REVIEW_REQUEST : FIRST_REVIEW_REQUEST_LEVEL))
        {
            requestedReview = true;
            StorageController.PlayerPrefsSetBool(REQUESTED_REVIEW_KEY, requestedReview);
            reviewCounter = 0;
            PlayerPrefs.SetInt(REVIEW_COUNTER_KEY, reviewCounter);
            uiController.ShowReviewPrompt();
        }
    }

    /// <summary>
    /// With the counter and request keys deleted, Awake falls back to their defaults, while the
    /// saved gotReview flag stops ShowReviewPrompt from acting again.
    /// </summary>
    public static void GotReview()
    {
        gotReview = true;
        StorageController.PlayerPrefsSetBool(GOT_REVIEW_KEY, gotReview);
        PlayerPrefs.DeleteKey(REVIEW_COUNTER_KEY);
        PlayerPrefs.DeleteKey(REQUESTED_REVIEW_KEY);
    }

    // Use this for initialization
    void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(this);         //Keeps this object alive across scene changes

        // The language must be set before any text lookup, and the JSON must be parsed before the
        // GetLevelInfo call at the end of Awake.
        language = StorageController.currentLanguage.ToString();

        gameData = JsonLoader.LoadLevelData(levelDataJson.text);

        // Saved progress and settings; the level select shows the unlocked point of maxLevel.
        currentLevel = StorageController.GetCurrentLevel(DEFAULT_LEVEL);
        maxLevel = StorageController.GetMaxLevel(DEFAULT_LEVEL);
        paid = StorageController.GetPaid(DEFAULT_PAID);
        exitedGracefully = StorageController.PlayerPrefsGetBool(EXITED_GRACEFULLY_KEY, DEFAULT_EXITED_GRACEFULLY);
        musicEnabled = StorageController.PlayerPrefsGetBool(MUSIC_ENABLED_KEY, DEFAULT_MUSIC_ENABLED);
        // Volumes are derived from the loaded enabled flags, the same way the toggles derive them.
        musicVolume = (byte)(musicEnabled ? 1 : 0);
        sfxEnabled = StorageController.PlayerPrefsGetBool(SFX_ENABLED_KEY, DEFAULT_SFX_ENABLED);
        sfxVolume = (byte)(sfxEnabled ? 1 : 0);
        performanceMode = StorageController.PlayerPrefsGetBool(PERFORMANCE_MODE_KEY, DEFAULT_PERFORMANCE_MODE);
        performanceModeManual = StorageController.PlayerPrefsGetBool(PERFORMANCE_MODE_MANUAL_KEY, DEFAULT_PERFORMANCE_MODE_MANUAL);
        skipCutscenes = StorageController.PlayerPrefsGetBool(SKIP_CUTSCENES_KEY, DEFAULT_SKIP_CUTSCENES);
        requestedReview = StorageController.PlayerPrefsGetBool(REQUESTED_REVIEW_KEY, DEFAULT_REQUESTED_REVIEW);
        gotReview = StorageController.PlayerPrefsGetBool(GOT_REVIEW_KEY, DEFAULT_GOT_REVIEW);
        reviewCounter = PlayerPrefs.GetInt(REVIEW_COUNTER_KEY, DEFAULT_REVIEW_COUNTER);
        // The unlocked world and level come from the saved maxLevel here; HandleLevelStart
        // refreshes them as levels are played.
        LevelInfo maxLevelInfo = GetLevelInfo(maxLevel);
        unlockedWorld = maxLevelInfo.worldNumber;
        unlockedLevelNumberWithinWorld = maxLevelInfo.levelNum;
    }

    /// <summary>
    /// True once a GlobalController has woken in this run.
    /// </summary>
    public static bool IsInitialized()
    {
        return _instance != null;
    }

    private void PrintDeviceDetails()
    {
        Debug.Log("Printing device details disabled for build version. Uncomment to enable (may require additional permissions)");
    }
}
