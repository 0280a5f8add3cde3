/*
 * Drives the game's screen-level UI from one persistent MonoBehaviour: splash and tap-to-start,
 * title cards, loading tips, level and cutscene HUDs, pause menus, the support, pictures and
 * settings screens, and a review prompt. Awake stores the instance in a static field and keeps it
 * across scene loads, so the static entry points called by level and cutscene code reach it.
 * Visibility goes through ShowCanvasGroup, and most transitions call HideAllUI first and then show
 * one group. Update runs the timed crossfade between a pause menu and an extra screen set up by
 * ShowExtraScreen, turns Escape presses into back actions, and finishes the splash screen and
 * intro music fade. A non-null GameController.GetInstance() marks a playable level; otherwise a
 * cutscene is assumed.
 */
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;
using static GlobalController;

public class uiController : MonoBehaviour
{
    /// <summary>
    /// Scene build index that LoadLevelSelect passes to EndLevel.
    /// </summary>
    public static byte LEVEL_SELECT_IDX = 58;
    public static byte PAYWALL_IDX = 59;
    /// <summary>
    /// Total seconds of a screen crossfade; the outgoing side fades during the first half and the
    /// incoming side during the second.
    /// </summary>
    private static float SCREEN_CHANGE_TIME = 0.5f;
    private const float VOLUME_FADE_SPEED = 3;
    /// <summary>
    /// Seconds over which the intro music volume falls from 1 to 0 after the splash screen ends.
    /// </summary>
    private const float INTRO_MUSIC_FADE_TIME = 1;
    private const string PRODUCT_NAME = "com.example.whereshadowsslumber";
    /// <summary>
    /// Sound names passed to SoundManager.PlaySound.
    /// </summary>
    private const string TAP_TO_START_SOUND = "TapToStart";
    private const string PAUSE_SOUND = "OpenMenu";
    private const string UNPAUSE_SOUND = "CloseMenu";
    /// <summary>
    /// Keys passed to GetAdditionalText for the review prompt labels.
    /// </summary>
    private const string REQUEST_REVIEW = "RequestReview";
    private const string DO_REVIEW = "DoReview";
    private const string DONT_REVIEW = "DontReview";
    private const string STOP_REVIEW_REQUESTS = "StopReviewRequests";
    /// <summary>
    /// Keys that InitializeAllText looks up through GlobalController.GetAdditionalText; each result
    /// fills every Text in the matching array below.
    /// </summary>
    private static string LEVEL_SELECT = "Level Select";
    private static string RESET = "Reset";
    private static string SETTINGS = "Settings";
    private static string EXIT = "Exit";
    private static string AUDIO_SETTINGS = "Audio Settings";
    private static string MUSIC = "Music";
    private static string SOUND_EFFECTS = "Sound Effects";
    private static string POWER_SETTINGS = "Power Settings";
    private static string PERFORMANCE = "Performance";
    private static string QUALITY = "Quality";
    private static string AUTO_SKIP_CUTSCENES = "Auto Skip Cutscenes";
    private static string TAP_TO_START = "Tap to Start";
    private static string SKIP = "Skip";

    /// <summary>
    /// Set in Awake; the static methods reach the UI through it, and several of them return early
    /// when it is missing.
    /// </summary>
    private static uiController _instance;
    public EventSystem eventSystem;
    public Canvas ghostCanvas;
    public Canvas overlayCanvas;
    public CanvasGroup inGameUserInterface;
    public CanvasGroup inCutsceneUserInterface;
    public CanvasGroup movingButtons;
    public CanvasGroup movingCutsceneButtons;
    public CanvasGroup levelTitleCard;
    public CanvasGroup cutsceneTitleCard;
    public CanvasGroup level;
    public CanvasGroup levelPauseMenu;
    public CanvasGroup cutscene;
    public CanvasGroup cutscenePauseMenu;
    public CanvasGroup support;
    public CanvasGroup pictures;
    public CanvasGroup settings;
    public CanvasGroup loadingTip;
    public CanvasGroup tapToStart;
    public CanvasGroup requestReview;
    public CanvasGroup blackground;
    /// <summary>
    /// Indexed by a level's number within its world (levelNum minus offset) to pick the title-card
    /// digit sprite.
    /// </summary>
    public Sprite[] numberTextures;
    public Text[] levelSelectTexts;
    public Text[] resetTexts;
    public Text[] settingsTexts;
    public Text[] exitTexts;
    public Text[] audioSettingsTexts;
    public Text[] musicTexts;
    public Text[] soundEffectsTexts;
    public Text[] powerSettingsTexts;
    public Text[] performanceTexts;
    public Text[] qualityTexts;
    public Text[] autoSkipCutscenesTexts;
    public Text[] loadingTipTexts;
    public Text[] tapToStartTexts;
    /// <summary>
    /// Indices 0 and 1 hold a level's world and level name, 2 and 3 a cutscene's, as ShowTitleCard
    /// fills them.
    /// </summary>
    public Text[] pauseTitleTexts;
    public Text[] skipTexts;
    public Text[] requestReviewTexts;
    public Text[] doReviewTexts;
    public Text[] dontReviewTexts;
    public Text[] stopReviewRequestTexts;
    public UI_RevealAfterSeconds logo;
    public UI_RevealAfterSeconds screenCover;
    public Image titlecardNumberImage;
    /// <summary>
    /// Each toggle has two state children; Start deactivates the one that does not match the saved
    /// setting.
    /// </summary>
    public GameObject powerSettingsToggle;
    public GameObject musicToggle;
    public GameObject sfxToggle;
    public GameObject autoSkipCutscenesToggle;
    /// <summary>
    /// Read by HandleBackButton to decide whether Escape pauses or resumes.
    /// </summary>
    private bool isPaused = false;
    /// <summary>
    /// Seconds left in the running crossfade; Update animates only while it is positive.
    /// </summary>
    private float screenChangeTimer = 0;
    /// <summary>
    /// Final alphas of the pause menus and of activeExtraScreen for the current crossfade;
    /// ShowExtraScreen always sets them to 1 and 0 in opposite pairs.
    /// </summary>
    private float mainScreenTargetAlpha = 1f;
    private float extraScreenTargetAlpha = 0;
    private float canvasWidth;
    /// <summary>
    /// Group faded in or out by the running crossfade; Update reads it only after ShowExtraScreen
    /// has set it.
    /// </summary>
    private CanvasGroup activeExtraScreen;
    private Text[] levelTitleCardTexts;
    private Text[] cutsceneTitleCardTexts;
    private UI_RevealAfterSeconds levelTitleCardReveal;
    private UI_RevealAfterSeconds cutsceneTitleCardReveal;
    private UI_RevealAfterSeconds loadingTipReveal;
    private UI_RevealAfterSeconds tapToStartReveal;
    /// <summary>
    /// Set by EndSplashScreen; Update loads the next scene once the logo has faded out.
    /// </summary>
    private bool splashScreenEnding = false;
    private float introMusicFadeTimer = 0;
    public AudioSource introMusicAudioSource;
    /// <summary>
    /// True while Escape is held, so one press triggers exactly one back action.
    /// </summary>
    private bool wentBack;

    public Text debugText;
    public GameObject secretButton;
    public GameObject debugModeButton;
    public GameObject appReceiptButton;

    private void Awake()
    {
        // The static reference and the persisted objects survive scene loads, so the UI and its
        // event system carry across levels.
        _instance = this;
        DontDestroyOnLoad(this);
        DontDestroyOnLoad(eventSystem.gameObject);
        DontDestroyOnLoad(ghostCanvas.gameObject);
    }

    // Use this for initialization
    private void Start()
    {
        canvasWidth = gameObject.GetComponent<Canvas>().pixelRect.width;
        support.alpha = 0;
        pictures.alpha = 0;
        settings.alpha = 0;
        levelTitleCardTexts = levelTitleCard.GetComponentsInChildren<Text>();
        levelTitleCardReveal = levelTitleCard.GetComponentInChildren<UI_RevealAfterSeconds>();
        cutsceneTitleCardTexts = cutsceneTitleCard.GetComponentsInChildren<Text>();
        cutsceneTitleCardReveal = cutsceneTitleCard.GetComponentInChildren<UI_RevealAfterSeconds>();
        loadingTipReveal = loadingTip.GetComponentInChildren<UI_RevealAfterSeconds>();
        // Everything is hidden first, then tap-to-start is shown without taking input and its
        // reveal restarted.
        HideAllUI();
        ShowCanvasGroup(tapToStart, true, false);
        tapToStartReveal = tapToStart.GetComponent<UI_RevealAfterSeconds>();
        tapToStartReveal.Reset();
        AdjustScreenPositioning();
        InitializeAllText();
        // A true setting hides child 1 and a false one hides child 0, so the remaining child shows
        // the saved state; the Toggle methods swap the two on each press.
        powerSettingsToggle.transform.GetChild(GlobalController.performanceMode ? 1 : 0).gameObject.SetActive(false);
        musicToggle.transform.GetChild(GlobalController.musicEnabled ? 1 : 0).gameObject.SetActive(false);
        sfxToggle.transform.GetChild(GlobalController.sfxEnabled ? 1 : 0).gameObject.SetActive(false);
        autoSkipCutscenesToggle.transform.GetChild(GlobalController.skipCutscenes ? 1 : 0).gameObject.SetActive(false);

    }

    /// <summary>
    /// Every element of an array receives the same string, the localized text for that array's key.
    /// </summary>
    private void InitializeAllText()
    {
        for (byte i = 0; i < levelSelectTexts.Length; i++)
        {
            levelSelectTexts[i].text = GlobalController.GetAdditionalText(LEVEL_SELECT);
        }
        for (byte i = 0; i < resetTexts.Length; i++)
        {
            resetTexts[i].text = GlobalController.GetAdditionalText(RESET);
        }
        for (byte i = 0; i < settingsTexts.Length; i++)
        {
            settingsTexts[i].text = GlobalController.GetAdditionalText(SETTINGS);
        }
        for (byte i = 0; i < exitTexts.Length; i++)
        {
            exitTexts[i].text = GlobalController.GetAdditionalText(EXIT);
        }
        for (byte i = 0; i < audioSettingsTexts.Length; i++)
        {
            audioSettingsTexts[i].text = GlobalController.GetAdditionalText(AUDIO_SETTINGS);
        }
        for (byte i = 0; i < musicTexts.Length; i++)
        {
            musicTexts[i].text = GlobalController.GetAdditionalText(MUSIC);
        }
        for (byte i = 0; i < soundEffectsTexts.Length; i++)
        {
            soundEffectsTexts[i].text = GlobalController.GetAdditionalText(SOUND_EFFECTS);
        }
        for (byte i = 0; i < powerSettingsTexts.Length; i++)
        {
            powerSettingsTexts[i].text = GlobalController.GetAdditionalText(POWER_SETTINGS);
        }
        for (byte i = 0; i < performanceTexts.Length; i++)
        {
            performanceTexts[i].text = GlobalController.GetAdditionalText(PERFORMANCE);
        }
        for (byte i = 0; i < qualityTexts.Length; i++)
        {
            qualityTexts[i].text = GlobalController.GetAdditionalText(QUALITY);
        }
        for (byte i = 0; i < autoSkipCutscenesTexts.Length; i++)
        {
            autoSkipCutscenesTexts[i].text = GlobalController.GetAdditionalText(AUTO_SKIP_CUTSCENES);
        }
        for (byte i = 0; i < tapToStartTexts.Length; i++)
        {
            tapToStartTexts[i].text = GlobalController.GetAdditionalText(TAP_TO_START);
        }
        for (byte i = 0; i < skipTexts.Length; i++)
        {
            skipTexts[i].text = GlobalController.GetAdditionalText(SKIP);
        }
        for (byte i = 0; i < requestReviewTexts.Length; i++)
        {
            requestReviewTexts[i].text = GlobalController.GetAdditionalText(REQUEST_REVIEW);
        }
        for (byte i = 0; i < doReviewTexts.Length; i++)
        {
            doReviewTexts[i].text = GlobalController.GetAdditionalText(DO_REVIEW);
        }
        for (byte i = 0; i < dontReviewTexts.Length; i++)
        {
            dontReviewTexts[i].text = GlobalController.GetAdditionalText(DONT_REVIEW);
        }
        for (byte i = 0; i < stopReviewRequestTexts.Length; i++)
        {
            stopReviewRequestTexts[i].text = GlobalController.GetAdditionalText(STOP_REVIEW_REQUESTS);
        }
    }

    /// <summary>
    /// Fits the listed panels into the allowed aspect range by moving their anchors: tall screens
    /// get top and bottom margins, wide ones get side margins and smaller fonts. Screens inside the
    /// range are left as they are.
    /// </summary>
    private void AdjustScreenPositioning()
    {
        // Height divided by width, so a larger value means a taller screen.
        float aspectRatio = ((float)Screen.height / (float)Screen.width);
        RectTransform[] canvasElements = new RectTransform[]{
            loadingTip.gameObject.GetComponent<RectTransform>(),
            inGameUserInterface.gameObject.GetComponent<RectTransform>(),
            inCutsceneUserInterface.gameObject.GetComponent<RectTransform>(),
            levelTitleCard.gameObject.GetComponent<RectTransform>(),
            cutsceneTitleCard.gameObject.GetComponent<RectTransform>(),
            support.gameObject.GetComponent<RectTransform>(),
            pictures.gameObject.GetComponent<RectTransform>(),
            settings.gameObject.GetComponent<RectTransform>(),
            requestReview.gameObject.GetComponent<RectTransform>(),
            tapToStart.gameObject.GetComponent<RectTransform>(),
            blackground.gameObject.GetComponent<RectTransform>()
        };
        if (aspectRatio > CamResize.MAX_ASPECT_RATIO)
        {
            // this is a weird device
            float howMuchToReduce = (CamResize.MAX_ASPECT_RATIO / aspectRatio);
            // Panels keep MAX/aspect of the height, centered: with a limit of 2 and a ratio of
            // 2.5, 0.8 remains and each margin is 0.1, giving y anchors from 0.1 to 0.9.
            float remainder = 1 - howMuchToReduce;
            float newMargin = remainder / 2;
            for (byte i = 0; i < canvasElements.Length; i++)
            {
                // Only the y anchors change; each panel keeps its x anchors.
                canvasElements[i].anchorMin = new Vector2(canvasElements[i].anchorMin.x, newMargin);
                canvasElements[i].anchorMax = new Vector2(canvasElements[i].anchorMax.x, 1f - newMargin);
            }
        } else if (aspectRatio < CamResize.MIN_ASPECT_RATIO) {
            // this is a tablet
            // shrink everything horizontally so it fits
            float horizontalAdjustment = 1 - (aspectRatio / CamResize.MIN_ASPECT_RATIO);
            // With a ratio of 1.2 against a minimum of 1.6, the adjustment is 0.25, each side
            // margin 0.125, and newScale 0.75, the fraction of width that remains.
            float newMargin = horizontalAdjustment / 2;
            float newScale = 1 - newMargin * 2;
            for (byte i = 0; i < canvasElements.Length; i++)
            {
                canvasElements[i].anchorMin = new Vector2(newMargin, canvasElements[i].anchorMin.y);
                canvasElements[i].anchorMax = new Vector2(1f - newMargin, canvasElements[i].anchorMax.y);
            }
            // also shrink some text
            Text[][] textsToAdjust = new Text[][]{ levelSelectTexts, resetTexts, settingsTexts, exitTexts, audioSettingsTexts, musicTexts, soundEffectsTexts, powerSettingsTexts, performanceTexts, qualityTexts, autoSkipCutscenesTexts, loadingTipTexts, tapToStartTexts, pauseTitleTexts, skipTexts, requestReviewTexts, doReviewTexts, dontReviewTexts, stopReviewRequestTexts};
            for ( byte i = 0; i < textsToAdjust.Length; i++)
            {
                for (byte j = 0; j < textsToAdjust[i].Length; j++)
                {
                    // Fonts shrink by a third of the width reduction: newScale 0.75 gives (1 +
                    // 1.5) / 3, so size 30 becomes 25; the int cast truncates any fraction.
                    textsToAdjust[i][j].fontSize = (int)(textsToAdjust[i][j].fontSize * (1 + 2 * newScale) / 3);
                }
            }
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // Crossfade started by ShowExtraScreen; the timer counts down from SCREEN_CHANGE_TIME to
        // 0.
        if (screenChangeTimer > 0)
        {
            if (extraScreenTargetAlpha > 0)
            {
                // Fading in: t is 2 * timer / SCREEN_CHANGE_TIME, which Lerp clamps to 1 while
                // over half the time remains, so alpha stays 0 and then rises to 1 in the second
                // half (timer 0.125 gives 0.5).
                activeExtraScreen.alpha = Mathf.Lerp(extraScreenTargetAlpha, 1 - extraScreenTargetAlpha, (2 * screenChangeTimer) / SCREEN_CHANGE_TIME);
            } else
            {
                // Fading out: t falls from 1 to 0 over the first half (timer 0.375 gives 0.5) and
                // is clamped to 0 after that, so this side is gone before the other appears.
                activeExtraScreen.alpha = Mathf.Lerp(extraScreenTargetAlpha, 1 - extraScreenTargetAlpha, (2 * (screenChangeTimer - SCREEN_CHANGE_TIME / 2)) / SCREEN_CHANGE_TIME);
            }
            if (mainScreenTargetAlpha > 0)
            {
                float myAlpha = Mathf.Lerp(mainScreenTargetAlpha, 1 - mainScreenTargetAlpha, (2 * screenChangeTimer) / SCREEN_CHANGE_TIME);
                // Both pause menus share one alpha, whichever of them is in use.
                levelPauseMenu.alpha = myAlpha;
                cutscenePauseMenu.alpha = myAlpha;
            } else
            {
                float myAlpha = Mathf.Lerp(mainScreenTargetAlpha, 1 - mainScreenTargetAlpha, (2 * (screenChangeTimer - SCREEN_CHANGE_TIME / 2)) / SCREEN_CHANGE_TIME);
                levelPauseMenu.alpha = myAlpha;
                cutscenePauseMenu.alpha = myAlpha;
            }
            screenChangeTimer -= Time.deltaTime;
            if (screenChangeTimer <= 0)
            {
                // Snap to the exact targets, because the values above used the timer from before
                // this frame's decrement.
                activeExtraScreen.alpha = extraScreenTargetAlpha;
                levelPauseMenu.alpha = mainScreenTargetAlpha;
                cutscenePauseMenu.alpha = mainScreenTargetAlpha;
                // The side that faded out is then hidden fully, which also removes its input.
                if (extraScreenTargetAlpha > 0)
                {
                    ShowCanvasGroup(levelPauseMenu, false);
                    ShowCanvasGroup(cutscenePauseMenu, false);
                } else if (mainScreenTargetAlpha > 0)
                {
                    ShowCanvasGroup(activeExtraScreen, false);
                }
            }
        }
        // In Unity the Android back button reads as Escape; it is acted on only on the first frame
        // it is seen held.
        if (Input.GetKey(KeyCode.Escape))
        {
            if (!wentBack)
            {
                HandleBackButton();
                wentBack = true;
            }
        } else if (wentBack)
        {
            wentBack = false;
        }

        // Waits for the logo fade started by EndSplashScreen; the flag is cleared first so the
        // load is requested once.
        if (splashScreenEnding && logo && logo.GetAlpha() <= 0)
        {
            splashScreenEnding = false;
            GlobalController.LoadLevel(-1);
        }

        if (introMusicFadeTimer > 0)
        {
            // Volume equals the remaining fraction of the fade, so 0.25 s left gives 0.25; once
            // the timer goes negative Lerp clamps to 0. With music off the volume is left alone.
            introMusicFadeTimer -= Time.deltaTime;
            if (GlobalController.musicEnabled)
            {
                introMusicAudioSource.volume = Mathf.Lerp(0, 1, introMusicFadeTimer / INTRO_MUSIC_FADE_TIME);
            }
        }
    }

    /// <summary>
    /// Ends the running level or cutscene with the level-select scene as the next one.
    /// </summary>
    public void LoadLevelSelect()
    {
        HideAllUI();
        if (GameController.GetInstance() != null)
        {
            GameController.EndLevel(LEVEL_SELECT_IDX, true);

        }
        else
        {
            CutsceneManager.EndLevel(LEVEL_SELECT_IDX, true);
        }
    }

    public void RestartLevel()
    {
        HideAllUI();
        if (GameController.GetInstance() != null)
        {
            // GameController takes a byte index, so the build index is cast; CutsceneManager
            // receives the int unchanged.
            GameController.EndLevel((byte)SceneManager.GetActiveScene().buildIndex, false);
        } else
        {
            CutsceneManager.EndLevel(SceneManager.GetActiveScene().buildIndex, false);
        }
    }

    /// <summary>
    /// Swaps the level HUD for the pause menu over a black backdrop, or back again; game input is
    /// disabled while paused and the music paused. The sound is skipped when no SoundManager
    /// exists.
    /// </summary>
    public void SetLevelPaused(bool paused)
    {
        isPaused = paused;
        GameController.SetInputDisabled(paused);
        ShowCanvasGroup(level, !paused);
        ShowCanvasGroup(levelPauseMenu, paused);
        ShowCanvasGroup(blackground, paused);
        if (paused)
        {
            MusicManager.PauseSound();
        }
        else
        {
            MusicManager.UnPauseSound();
        }
        if (SoundManager.HasInstance ())
        {
            SoundManager.PlaySound(paused ? PAUSE_SOUND : UNPAUSE_SOUND);
        }
    }

    /// <summary>
    /// Cutscene counterpart of SetLevelPaused; it leaves game input, music and sound alone.
    /// </summary>
    public void PauseCutscene()
    {
        isPaused = true;
        CutsceneManager.SetPaused(true);
        ShowCanvasGroup(cutscene, false);
        ShowCanvasGroup(cutscenePauseMenu, true);
        ShowCanvasGroup(blackground, true);
    }

    public void UnpauseCutscene()
    {
        isPaused = false;
        CutsceneManager.SetPaused(false);
        ShowCanvasGroup(cutscene, true);
        ShowCanvasGroup(cutscenePauseMenu, false);
        ShowCanvasGroup(blackground, false);
    }

    public void SkipCutscene()
    {
        HideAllUI();
        CutsceneManager.SkipCutscene();
    }

    /// <summary>
    /// Starts a crossfade between the pause menu and one extra screen. The given screen is made
    /// visible and interactive at once and the other two hidden; from the next frame Update drives
    /// the alphas and hides the faded-out side when the timer ends. With show false the same screen
    /// stays active so it can fade out while the pause menu returns.
    /// </summary>
    private void ShowExtraScreen(CanvasGroup screen, bool show = true)
    {
        ShowCanvasGroup(support, screen == support);
        ShowCanvasGroup(pictures, screen == pictures);
        ShowCanvasGroup(settings, screen == settings);
        if (!show)
        {
            // just make sure the pause menu is showing
            if (GameController.GetInstance() != null)
            {
                ShowCanvasGroup(levelPauseMenu);
            } else
            {
                ShowCanvasGroup(cutscenePauseMenu);
            }
        }
        screenChangeTimer = SCREEN_CHANGE_TIME;
        if (show)
        {
            extraScreenTargetAlpha = 1f;
            mainScreenTargetAlpha = 0f;
        }
        else
        {
            extraScreenTargetAlpha = 0;
            mainScreenTargetAlpha = 1f;
        }
        // Update fades this group, so it is set for both show and hide calls.
        activeExtraScreen = screen;
    }

    public void ShowSupportScreen(bool show = true)
    {
        ShowExtraScreen(support, show);
    }

    public void ShowPicturesScreen(bool show = true)
    {
        ShowExtraScreen(pictures, show);
    }

    public void ShowSettingsScreen(bool show = true)
    {
        ShowExtraScreen(settings, show);
        if (!show)
        {
            // Writes PlayerPrefs to disk when the settings screen closes.
            PlayerPrefs.Save();
        }
    }

    public void ExitGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// Checks support, pictures and settings in that order and returns the first at full alpha.
    /// Returns null when the pause menu is the crossfade target or when no extra screen has reached
    /// alpha 1 yet, as during a fade-in.
    /// </summary>
    private CanvasGroup GetShownExtraScreen()
    {
        if (mainScreenTargetAlpha == 1f)
        {
            // main screen must be showing currently
            return null;
        }
        if (support.alpha >= 1)
        {
            return support;
        }
        else if (pictures.alpha >= 1)
        {
            return pictures;
        }
        else if (settings.alpha >= 1)
        {
            return settings;
        }
        return null;
    }

    /// <summary>
    /// Alpha is either 0 or 1; input and raycast blocking need both show and interactable, so
    /// interactable false gives a visible panel that lets touches through. ignoreParentGroups
    /// follows show, so a shown group is not dimmed or disabled by parent CanvasGroups.
    /// </summary>
    public void ShowCanvasGroup(CanvasGroup groupToShow, bool show = true, bool interactable = true)
    {
        groupToShow.alpha = show ? 1 : 0;
        groupToShow.interactable = show && interactable;
        groupToShow.blocksRaycasts = show && interactable;
        groupToShow.ignoreParentGroups = show;
    }

    public void ToggleButton(GameObject existingButton, GameObject newButton)
    {
    }

    /// <summary>
    /// Static form of HideAllUI that also stops the ghost-world screen cover.
    /// </summary>
    public static void HideUI()
    {
        _instance.HideAllUI();
        ResetGhostWorldFade();
    }

    /// <summary>
    /// Hides the managed panels so callers can show the one they need; the review prompt is not
    /// among them.
    /// </summary>
    public void HideAllUI()
    {
        ShowCanvasGroup(inGameUserInterface, false);
        ShowCanvasGroup(inCutsceneUserInterface, false);
        ShowCanvasGroup(levelTitleCard, false);
        ShowCanvasGroup(cutsceneTitleCard, false);
        ShowCanvasGroup(level, false);
        ShowCanvasGroup(levelPauseMenu, false);
        ShowCanvasGroup(cutscene, false);
        ShowCanvasGroup(cutscenePauseMenu, false);
        ShowCanvasGroup(support, false);
        ShowCanvasGroup(pictures, false);
        ShowCanvasGroup(settings, false);
        ShowCanvasGroup(loadingTip, false, false);
        ShowCanvasGroup(tapToStart, false, false);
        ShowCanvasGroup(blackground, false);
    }

    /// <summary>
    /// screenCover is stopped even when show is false.
    /// </summary>
    public static void ShowInGameUI(bool show = true)
    {
        if (!_instance)
        {
            return;
        }
        _instance.HideAllUI();
        if (show)
        {
            _instance.ShowCanvasGroup(_instance.level, true);
        }
        _instance.screenCover.Stop();
    }

    public static void ShowInCutsceneUI(bool show = true)
    {
        if (!_instance)
        {
            return;
        }
        _instance.HideAllUI();
        if (show)
        {
            _instance.ShowCanvasGroup(_instance.cutscene, true);
        }
    }

    /// <summary>
    /// Called when a level or cutscene loads: shows tap-to-start with the matching title card,
    /// fills title and pause-menu texts from the level info, and points the ghost canvas at the
    /// level's ghost camera when there is one.
    /// </summary>
    public static void ShowTitleCard(int levelNum)
    {
        if (!_instance)
        {
            return;
        }
        _instance.HideAllUI();
        LevelInfo levelInfo = GlobalController.GetLevelInfo(levelNum);
        _instance.ShowCanvasGroup(_instance.tapToStart, true, false);
        _instance.tapToStartReveal.Reset();
        if (levelInfo.isCutscene)
        {
            // For this cutscene the title card and tap prompt are skipped and playback starts at
            // once; the texts below are still filled.
            if (levelInfo.worldNumber == 7 && levelInfo.levelNum == 6)
            {
                _instance.tapToStartReveal.Stop();
                _instance.cutsceneTitleCardReveal.Stop();
                CutsceneManager.SetPaused(false);
                ShowInCutsceneUI();
            } else
            {
                _instance.ShowCanvasGroup(_instance.cutsceneTitleCard, true);
                _instance.cutsceneTitleCardReveal.Reset();
            }
            _instance.cutsceneTitleCardTexts[0].text = levelInfo.worldName;
            _instance.cutsceneTitleCardTexts[1].text = levelInfo.levelName;
            _instance.pauseTitleTexts[2].text = levelInfo.worldName;
            _instance.pauseTitleTexts[3].text = levelInfo.levelName;
        }
        else
        {
            _instance.ShowCanvasGroup(_instance.levelTitleCard, true);
            _instance.levelTitleCardReveal.Reset();
            _instance.levelTitleCardTexts[0].text = levelInfo.worldName;
            _instance.levelTitleCardTexts[1].text = levelInfo.levelName;
            _instance.pauseTitleTexts[0].text = levelInfo.worldName;
            // The shown number is one-based within the world: levelNum 5 with offset 3 shows "3 -
            // " plus the name and uses numberTextures[2].
            _instance.pauseTitleTexts[1].text = (levelInfo.levelNum + 1 - levelInfo.offset) + " - " + levelInfo.levelName;
            _instance.titlecardNumberImage.sprite = _instance.numberTextures[levelInfo.levelNum - levelInfo.offset];
        }
        if (GameController.GetInstance())
        {
            Camera ghostCam = GameController.GetInstance().ghostCam;
            if (ghostCam)
            {
                // The ghost canvas renders through the ghost camera one unit in front of it; with
                // no level or no ghost camera it is switched off.
                _instance.ghostCanvas.gameObject.SetActive(true);
                _instance.ghostCanvas.worldCamera = ghostCam;
                _instance.ghostCanvas.planeDistance = 1;
            }
            else
            {
                _instance.ghostCanvas.gameObject.SetActive(false);
            }
        }
        else
        {
            _instance.ghostCanvas.gameObject.SetActive(false);
        }
        // A freshly shown level starts unpaused, so the next back press pauses.
        _instance.isPaused = false;
    }

    /// <summary>
    /// Handles the tap on the title card: stops the level title and tap prompt reveals, then
    /// unpauses the cutscene or starts the level and shows the matching HUD.
    /// </summary>
    public void HideTitleCard(bool isCutscene = false)
    {
        levelTitleCardReveal.Stop();
        tapToStartReveal.Stop();
        if (isCutscene)
        {
            CutsceneManager.SetPaused(false);
            ShowInCutsceneUI();
        }
        else
        {
            GameController.StartLevel();
            ShowInGameUI();
        }
        SoundManager.PlaySound(TAP_TO_START_SOUND);
    }

    /// <summary>
    /// fadeInTime becomes the reveal's waiting period before Reset restarts it. The reveal is
    /// returned so the loader can follow it, or null when no UI exists.
    /// </summary>
    public static UI_RevealAfterSeconds ShowLoadingTip(float fadeInTime = .5f)
    {
        if (!_instance)
        {
            return null;
        }
        _instance.HideAllUI();
        _instance.ShowCanvasGroup(_instance.loadingTip, true, false);
        _instance.loadingTipTexts[0].text = GlobalController.GetLoadingTip();
        _instance.loadingTipReveal.waitingPeriodInSeconds = fadeInTime;
        _instance.loadingTipReveal.Reset();
        return _instance.loadingTipReveal;
    }

    /// <summary>
    /// Fades the tip out through its reveal instead of hiding it at once.
    /// </summary>
    public static void HideLoadingTip()
    {
        _instance.loadingTipReveal.FadeOut();
    }

    /// <summary>
    /// Game input stays disabled until one of the three answers below enables it again.
    /// </summary>
    public static void ShowReviewPrompt()
    {
        GameController.SetInputDisabled(true);
        _instance.ShowCanvasGroup(_instance.requestReview, true);
        
    }

    public void dontReview()
    {
        GameController.SetInputDisabled(false);
        ShowCanvasGroup(_instance.requestReview, false, false);
    }

    /// <summary>
    /// Records the review through GlobalController, then opens the store listing through a market
    /// URI built from the package name constant.
    /// </summary>
    public void doReview()
    {
        GlobalController.GotReview();
        GameController.SetInputDisabled(false);
        ShowCanvasGroup(_instance.requestReview, false, false);
        Application.OpenURL("market://details?id=" + PRODUCT_NAME);
    }

    /// <summary>
    /// Records the same state as doReview without opening the store.
    /// </summary>
    public void stopReviewRequests()
    {
        GlobalController.GotReview();
        GameController.SetInputDisabled(false);
        ShowCanvasGroup(_instance.requestReview, false, false);
    }

    /// <summary>
    /// Acts on the toggle just clicked, read from the event system's current selection. rects[0] is
    /// the toggle's own RectTransform, so 1 and 2 are the next two in depth-first order, inactive
    /// ones included; flipping both swaps the visible state child that Start chose, then the
    /// setting is toggled.
    /// </summary>
    public void ToggleMusicEnabled()
    {
        RectTransform[] rects = eventSystem.currentSelectedGameObject.GetComponentsInChildren<RectTransform>(true);
        rects[1].gameObject.SetActive(!rects[1].gameObject.activeSelf);
        rects[2].gameObject.SetActive(!rects[2].gameObject.activeSelf);
        GlobalController.ToggleMusic();
    }

    /// <summary>
    /// Same child swap as ToggleMusicEnabled, for sound effects.
    /// </summary>
    public void ToggleSFXEnabled()
    {
        RectTransform[] rects = eventSystem.currentSelectedGameObject.GetComponentsInChildren<RectTransform>(true);
        rects[1].gameObject.SetActive(!rects[1].gameObject.activeSelf);
        rects[2].gameObject.SetActive(!rects[2].gameObject.activeSelf);
        GlobalController.ToggleSFX();
    }

    /// <summary>
    /// Same child swap as ToggleMusicEnabled, for the performance setting.
    /// </summary>
    public void TogglePerformance()
    {
        RectTransform[] rects = eventSystem.currentSelectedGameObject.GetComponentsInChildren<RectTransform>(true);
        rects[1].gameObject.SetActive(!rects[1].gameObject.activeSelf);
        rects[2].gameObject.SetActive(!rects[2].gameObject.activeSelf);
        GlobalController.TogglePerformanceManual();
    }

    /// <summary>
    /// Same child swap as ToggleMusicEnabled, for auto-skipping cutscenes.
    /// </summary>
    public void ToggleAutoSkipCutscenes()
    {
        RectTransform[] rects = eventSystem.currentSelectedGameObject.GetComponentsInChildren<RectTransform>(true);
        rects[1].gameObject.SetActive(!rects[1].gameObject.activeSelf);
        rects[2].gameObject.SetActive(!rects[2].gameObject.activeSelf);
        GlobalController.ToggleAutoSkipCutscenes();
    }

    /// <summary>
    /// Starts the logo and tap-prompt fade-outs; Update then loads the next scene once the logo is
    /// gone and lowers the intro music over INTRO_MUSIC_FADE_TIME.
    /// </summary>
    public void EndSplashScreen()
    {
        logo.FadeOut();
        tapToStartReveal.FadeOut();
        splashScreenEnding = true;
        introMusicFadeTimer = INTRO_MUSIC_FADE_TIME;
    }

    /// <summary>
    /// Restarts the screen cover's reveal; ResetGhostWorldFade stops it again.
    /// </summary>
    public static void FadeGhostWorldOut()
    {
        if (_instance && _instance.screenCover)
        {
            _instance.screenCover.Reset();
        }
    }

    public static void ResetGhostWorldFade()
    {
        if (_instance)
        {
            _instance.screenCover.Stop();
        }
    }

    /// <summary>
    /// With an extra screen fully shown, back fades it out to the pause menu; otherwise it toggles
    /// pause for the running level or cutscene.
    /// </summary>
    private void HandleBackButton()
    {
        CanvasGroup shownExtraScreen = GetShownExtraScreen();
        if (shownExtraScreen == null)
        {
            if (GameController.GetInstance())
            {
                SetLevelPaused(!isPaused);
            }
            else if (isPaused)
            {
                UnpauseCutscene();
            } else
            {
                PauseCutscene();
            }
        } else
        {
            ShowExtraScreen(shownExtraScreen, false);
        }
    }

    /// <summary>
    /// Debug text changes only while FeatureFlags.DEBUG is set; each call adds one line.
    /// </summary>
    public static void AppendDebugText(string text)
    {
        if (FeatureFlags.DEBUG)
        {
            _instance.debugText.text += text + "\n";
        }
    }

    public static void SetDebugText(string text)
    {
        if (FeatureFlags.DEBUG)
        {
            _instance.debugText.text = text;
        }
    }

    /// <summary>
    /// Replaces the hidden trigger button with the debug-mode and receipt buttons.
    /// </summary>
    public void ShowDebugButton()
    {
        secretButton.SetActive(false);
        debugModeButton.SetActive(true);
        appReceiptButton.SetActive(true);
    }

    public void EnableDebugMode()
    {
        FeatureFlags.toggleDebug();
    }

    /// <summary>
    /// Shows the receipt on success or appends a failure line; both go through the DEBUG-gated text
    /// helpers.
    /// </summary>
    public void GetAppReceipt()
    {
        Purchaser.GetAppReceipt((string receipt) =>
        {
            uiController.SetDebugText("App Receipt:\n" + receipt);
        },
            () =>
            {
                uiController.AppendDebugText("App receipt failed");
            });
    }
}
