/*
 * Runs one level's lifecycle. Awake and Start set up per-scene state, hold the player and input,
 * dim the lights and tell the audio managers to start, and StartLevel, called from outside,
 * releases control, fires the start triggerables and lets the light fade-in run. EndLevel picks
 * the next scene, fades lights and audio over END_LEVEL_TIME and fires the end triggerables.
 * Update counts that timer down, closes the frame-time stats and calls LoadNextScene, which ends
 * the level in each manager and loads the scene. Every static member works through the single
 * _instance, so this component must have woken before any of them is called.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Seconds for the end-of-level fade; endLevelTimer starts here and Update lerps the lights
    /// against it.
    /// </summary>
    private const float END_LEVEL_TIME = 2.0f;
    private const float LIGHT_FADE_IN_TIME = 2.0f;

    private const string LEVEL_COMPLETE_SOUND = "LevelComplete";
    /// <summary>
    /// Frame-time limits in seconds: a single frame over 0.1 s, or an average over 0.05 s, makes
    /// HandleLevelEndStats call SetPerformanceAuto(false).
    /// </summary>
    private const float MAX_FRAME_TIME_THRESHOLD = 0.1f;
    private const float AVG_FRAME_TIME_THRESHOLD = 0.05f;
    /// <summary>
    /// Frames skipped after the level starts before Update collects frame times; the same count is
    /// subtracted from frameCount when averaging.
    /// </summary>
    private const byte FRAME_COUNT_BUFFER = 20;

    static GameController _instance;

    /// <summary>
    /// Pool indices handed to PoolManager.GetPooledObject by the PlayClick methods.
    /// </summary>
    public byte clickWalkIdx = 1;
    public byte clickFailIdx = 2;
    public byte clickWaitIdx = 3;
    
    public WssLight[] allWssLights;

    /// <summary>
    /// Stream names passed to FXMachine.StartLevel, which disables those streams for this level.
    /// </summary>
    public string[] disabledStreams;

    public GameObject[] triggerOnStart;
    public GameObject[] triggerOnEnd;

    public Camera mainCam;
    public Camera ghostCam;

    public bool isLastLevelOfWorld = false;
    public bool hasCameraScalingIssue = false;

    /// <summary>
    /// Starts true so nothing responds before StartLevel; the countdown timers below only run once
    /// Update sees levelStarted.
    /// </summary>
    private bool inputDisabled = true;
    private float inputDisabledTimer;
    private bool playerDisabled;
    private float playerDisabledTimer;

    private bool paused = false;

    /// <summary>
    /// Light values captured in Start and again in EndLevel, used as the lerp end points for fading
    /// in and fading out.
    /// </summary>
    private float[] lightRanges;
    private float[] lightIntensities;
    private float lightFadeInTimer = LIGHT_FADE_IN_TIME;

    private Triggerable[] triggerOnStartTriggerables;
    private Triggerable[] triggerOnEndTriggerables;

    /// <summary>
    /// Frames left during which GetMonolithsDisabled returns true; Update lowers it by one each
    /// frame after the level starts.
    /// </summary>
    private byte monolithDisabledFrameCount;

    private float endLevelTimer;
    private byte nextScene;

    private bool showingLoadingTip;
    private UI_RevealAfterSeconds loadingTipReveal;
    private bool levelStarted;

    /// <summary>
    /// Chosen in EndLevel, passed on to each manager's EndLevel in LoadNextScene, and also decides
    /// how the next scene is loaded.
    /// </summary>
    private bool destroyControllers;

    private GameObject clickFeedbackObj;

    // Performance diagnostics
    private float maxFrameTime;
    private float avgFrameTime;
    private float frameCount;

    private AsyncOperation loadSceneOp;

    private void Awake()
    {
        _instance = this;

        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        // GlobalController.HandleLevelStart returns early when no GlobalController exists, so a
        // scene can still start without one.
        GlobalController.HandleLevelStart();

        Resources.UnloadUnusedAssets();
    }

	// Use this for initialization
	void Start ()
    {
        // Play scene title
        uiController.ShowTitleCard(SceneManager.GetActiveScene().buildIndex);

        // Prevent moving
        SetPlayerDisabled(true);
        SetInputDisabled(true);

        // Set up lights
        lightRanges = new float[allWssLights.Length];
        lightIntensities = new float[allWssLights.Length];
        // Lights begin at zero range and half intensity; Update restores the values saved here
        // over LIGHT_FADE_IN_TIME, but only once the level has started.
        for (byte i = 0; i < allWssLights.Length; i++)
        {
            lightRanges[i] = allWssLights[i].range;
            lightIntensities[i] = allWssLights[i].intensity;

            allWssLights[i].SetRange(0);
            allWssLights[i].intensity /= 2f;
        }
        
        // Initiate level start/setup functions on all its controller objects
        FXMachine.StartLevel(disabledStreams);
        SoundManager.StartLevel();
        BreathManager.StartLevel();

        System.GC.Collect();

        // Get all triggerable scripts on the GameObject list
        triggerOnStartTriggerables = new Triggerable[triggerOnStart.Length];
        // Triggerables are looked up once here, so StartLevel and EndLevel can fire them without
        // searching for components.
        for (byte i = 0; i < triggerOnStart.Length; i++)
        {
            triggerOnStartTriggerables[i] = triggerOnStart[i].GetComponent<Triggerable>();
        }

        triggerOnEndTriggerables = new Triggerable[triggerOnEnd.Length];
        for (byte i = 0; i < triggerOnEnd.Length; i++)
        {
            triggerOnEndTriggerables[i] = triggerOnEnd[i].GetComponent<Triggerable>();
        }
    }

    /// <summary>
    /// Sets levelStarted, which lets Update run its timers, the light fade-in and frame counting;
    /// it then releases player and input, starts music and fires each start triggerable with this
    /// GameObject as the source.
    /// </summary>
    public static void StartLevel()
    {
        _instance.levelStarted = true;

        SetPlayerDisabled(false);
        SetInputDisabled(false);
        MusicManager.StartMusic();

        for (byte i = 0; i < _instance.triggerOnStartTriggerables.Length; i++)
        {
            _instance.triggerOnStartTriggerables[i].Trigger(_instance.gameObject);
        }

        // Level start analytics event
        Analytics.CustomEvent("levelStart", new Dictionary<string, object> { { "levelNumber", SceneManager.GetActiveScene().buildIndex }, { "levelName", SceneManager.GetActiveScene().name }, { "editor", false } });

        // GlobalController decides from its saved review counter whether a prompt is shown.
        GlobalController.ShowReviewPrompt();
    }
    
    // Update is called once per frame
    void Update()
    {
        if (!levelStarted)
        {
            return;
        }

        // A timed disable from DisablePlayer or DisableInput ends when its timer reaches zero or
        // below; a disable set through SetPlayerDisabled or SetInputDisabled has no timer and
        // stays until cleared.
        if (playerDisabledTimer > 0)
        {
            playerDisabledTimer -= Time.deltaTime;
            if (playerDisabledTimer <= 0)
            {
                playerDisabled = false;
            }
        }

        if (inputDisabledTimer > 0)
        {
            inputDisabledTimer -= Time.deltaTime;
            if (inputDisabledTimer <= 0)
            {
                inputDisabled = false;
            }
        }

        if (monolithDisabledFrameCount > 0)
        {
            monolithDisabledFrameCount--;
        }

        if (lightFadeInTimer > 0)
        {
            lightFadeInTimer -= Time.deltaTime;

            // The timer runs from 2 to 0, so t runs from 1 to 0: range goes from 0 up to the saved
            // range and intensity from half to full. At timer 1 the range is half and the
            // intensity three quarters. Mathf.Lerp clamps t, so the frame the timer goes negative
            // sets the full values.
            for (byte i = 0; i < allWssLights.Length; i++)
            {
                allWssLights[i].SetRange(Mathf.Lerp(lightRanges[i], 0, lightFadeInTimer / LIGHT_FADE_IN_TIME));
                allWssLights[i].intensity = Mathf.Lerp(lightIntensities[i], lightIntensities[i] / 2f, lightFadeInTimer / LIGHT_FADE_IN_TIME);
            }
        }

        // This mirrors the fade-in. As t goes from 1 to 0, range falls from the values captured in
        // EndLevel to zero and intensity falls to half. It runs after the fade-in block, so it
        // wins on frames where both are active.
        if (endLevelTimer > 0)
        {
            endLevelTimer -= Time.deltaTime;

            // End new boundary lights
            for (byte i = 0; i < allWssLights.Length; i++)
            {
                allWssLights[i].SetRange(Mathf.Lerp(0, lightRanges[i], endLevelTimer / END_LEVEL_TIME));
                allWssLights[i].intensity = Mathf.Lerp(lightIntensities[i] / 2f, lightIntensities[i], endLevelTimer / END_LEVEL_TIME);
            }

            // On the frame the timer expires, the stats are closed before frameCount is
            // incremented below. The loading tip's reveal is kept so LoadNextScene can fade it
            // out.
            if (endLevelTimer <= 0)
            {
                HandleLevelEndStats();
                
                showingLoadingTip = true;
                loadingTipReveal = uiController.ShowLoadingTip(0.5f);
            }
        }

        // Set once the end timer runs out; LoadNextScene then runs once.
        if (showingLoadingTip)
        {
            showingLoadingTip = false;
            LoadNextScene();
        }

        // Keeps track of max and average frame rate after the first 20 frames 
        if (frameCount > FRAME_COUNT_BUFFER)
        {
            if (Time.deltaTime > maxFrameTime)
            {
                maxFrameTime = Time.deltaTime;
            }
            
            // The summed frame times are turned into an average by HandleLevelEndStats.
            avgFrameTime += Time.deltaTime;
        }
        frameCount++;
    }

    /// <summary>
    /// Ends the level in each system, passing destroyControllers to those that take it. It then
    /// fades the loading tip, raises GlobalController's review counter and loads nextScene. When
    /// controllers are destroyed, cutscenes are skipped and the target is not level select,
    /// GlobalController.LoadLevel goes through a loading scene; otherwise the index is loaded
    /// directly.
    /// </summary>
    private void LoadNextScene()
    {
        Node.EndLevel();
        Boundary.EndLevel();
        TerrainManager.EndLevel(destroyControllers);
        FXMachine.EndLevel(destroyControllers);
        SoundManager.EndLevel(destroyControllers);
        PoolManager.EndLevel(destroyControllers);
        BreathManager.EndLevel(destroyControllers);

        if (_instance.loadingTipReveal)
        {
            _instance.loadingTipReveal.FadeOut();
        }

        GlobalController.HandleLevelEnd();

        Debug.Log("Loading level: " + nextScene);

        if (destroyControllers && GlobalController.skipCutscenes && nextScene != uiController.LEVEL_SELECT_IDX)
        {
            // Load first level of the world
            GlobalController.LoadLevel(nextScene);
        }
        else
        {
            GlobalController.LoadSceneManual(nextScene);
        }
    }

    public void EndLevelInstance()
    {
        EndLevel();
    }

    /// <summary>
    /// The next scene is the following build index, and past the second-to-last index it wraps to
    /// 1. With 60 scenes, ending at index 58 gives 59, which exceeds 58, so the result is 1. With
    /// skipping on, it steps forward while GetLevelInfo reports a cutscene, stopping at
    /// MAX_LEVEL_INDEX.
    /// </summary>
    public static void EndLevel()
    {
        byte sceneNumber = (byte)(SceneManager.GetActiveScene().buildIndex + 1);

        // Handle ending on last level
        if (sceneNumber > SceneManager.sceneCountInBuildSettings - 2)
        {
            sceneNumber = 1;
        }
        else if (GlobalController.skipCutscenes)
        {
            // Handle skipping cutscenes
            GlobalController.LevelInfo sceneInfo = GlobalController.GetLevelInfo(sceneNumber);
            while (sceneInfo.isCutscene && sceneNumber < GlobalController.MAX_LEVEL_INDEX)
            {
                sceneNumber++;
                sceneInfo = GlobalController.GetLevelInfo(sceneNumber);
            }
        }

        // Managers are destroyed only when leaving the last level of a world with cutscene
        // skipping on.
        bool destroyControllers = _instance.isLastLevelOfWorld && GlobalController.skipCutscenes;

        EndLevel(sceneNumber, destroyControllers);
    }

    /// <summary>
    /// Starts the end sequence without loading anything. It blocks input, stores the target, fades
    /// the ghost world, music, sounds and FXMachine over END_LEVEL_TIME, and fires the end
    /// triggerables. Update loads the scene once endLevelTimer runs out.
    /// </summary>
    public static void EndLevel(byte sceneNumber, bool destroyControllers = false)
    {
        SetInputDisabled(true);
        
        _instance.nextScene = sceneNumber;
        _instance.endLevelTimer = END_LEVEL_TIME;

        uiController.FadeGhostWorldOut();

        SoundManager.PlayNonFadingSound(LEVEL_COMPLETE_SOUND);

        // The current light values become the start of the fade-out, so lights still mid fade-in
        // fade from where they are.
        for (byte i = 0; i < _instance.allWssLights.Length; i++)
        {
            _instance.lightRanges[i] = _instance.allWssLights[i].range;
            _instance.lightIntensities[i] = _instance.allWssLights[i].intensity;
        }

        _instance.destroyControllers = destroyControllers;
        MusicManager.FadeOut(END_LEVEL_TIME);
        SoundManager.FadeOut(END_LEVEL_TIME);
        FXMachine.FadeOut(END_LEVEL_TIME);

        for (byte i = 0; i < _instance.triggerOnEndTriggerables.Length; i++)
        {
            _instance.triggerOnEndTriggerables[i].Trigger(_instance.gameObject);
        }

        // Level end analytics event
        Analytics.CustomEvent("levelEnd", new Dictionary<string, object> { { "levelNumber", SceneManager.GetActiveScene().buildIndex }, { "levelName", SceneManager.GetActiveScene().name }, { "time", Time.timeSinceLevelLoad }, { "editor", false } });
    }

    /// <summary>
    /// The summed frame times are divided by frameCount minus the skipped frames. If either limit
    /// is exceeded, performance mode is set to false, which GlobalController ignores once the user
    /// has chosen a mode by hand.
    /// </summary>
    private void HandleLevelEndStats()
    {
        // frameCount should have been updated one extra time for the last frame
        avgFrameTime /= (frameCount - FRAME_COUNT_BUFFER);

        if (maxFrameTime > MAX_FRAME_TIME_THRESHOLD || avgFrameTime > AVG_FRAME_TIME_THRESHOLD)
        {
            GlobalController.SetPerformanceAuto(false);
        }
    }

    /// <summary>
    /// Returns false while no GameController exists.
    /// </summary>
    public static bool GetInputDisabled()
    {
        if (_instance)
        {
            return _instance.inputDisabled;
        }
        return false;
    }

    public static void SetInputDisabled(bool disabled)
    {
        _instance.inputDisabled = disabled;
    }

    /// <summary>
    /// Times of zero or less are ignored; a positive time sets the flag and restarts the countdown
    /// that Update runs after the level starts.
    /// </summary>
    public static void DisableInput(float time)
    {
        if (time > 0)
        {
            _instance.inputDisabled = true;
            _instance.inputDisabledTimer = time;
        }
    }

    public static bool GetPlayerDisabled()
    {
        return _instance.playerDisabled;
    }

    public static void SetPlayerDisabled(bool disabled)
    {
        _instance.playerDisabled = disabled;
    }

    public static void DisablePlayer(float time)
    {
        if (time > 0)
        {
            _instance.playerDisabled = true;
            _instance.playerDisabledTimer = time;
        }
    }

    public static bool GetLevelStarted()
    {
        if (_instance)
        {
            return _instance.levelStarted;
        }
        return false;
    }
    
    /// <summary>
    /// Moves the pooled feedback object to pos; if the pool returns none, nothing is placed.
    /// </summary>
    public static void PlayClickWalk(Vector3 pos)
    {
        _instance.clickFeedbackObj = PoolManager.GetPooledObject(_instance.clickWalkIdx);

        if (_instance.clickFeedbackObj)
        {
            _instance.clickFeedbackObj.transform.position = pos;
        }
    }

    public static void PlayClickWait(Vector3 pos)
    {
        _instance.clickFeedbackObj = PoolManager.GetPooledObject(_instance.clickWaitIdx);

        if (_instance.clickFeedbackObj)
        {
            _instance.clickFeedbackObj.transform.position = pos;
        }
    }

    public static void PlayClickFail(Vector3 pos)
    {
        _instance.clickFeedbackObj = PoolManager.GetPooledObject(_instance.clickFailIdx);

        if (_instance.clickFeedbackObj)
        {
            _instance.clickFeedbackObj.transform.position = pos;
        }
    }

    /// <summary>
    /// True until Update has counted the value from SetMonolithDisabledFrameCount down to zero.
    /// </summary>
    public static bool GetMonolithsDisabled()
    {
        return _instance.monolithDisabledFrameCount > 0;
    }

    public static void SetMonolithDisabledFrameCount(byte fc)
    {
        _instance.monolithDisabledFrameCount = fc;
    }

    public static GameController GetInstance()
    {
        return _instance;
    }
}
