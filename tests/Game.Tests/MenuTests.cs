/*
 * Drives the game's menus through the engine driver and checks them. It covers the pause menu and
 * its screens, the settings toggles and how they survive a reset, the level-select swiper, the
 * main-menu camera, the paywall, the debug and receipt buttons, the review prompt, the end screen
 * and the feature-flag components. Each test boots or builds a scene, feeds input through Key,
 * Drag or direct handler calls, and advances time with Frames. It then asserts on CanvasGroup
 * alpha, the active scene, PlayerPrefs and static controller flags. Calls whose only visible
 * effect is engine output, such as quitting or opening a URL, are checked through the text that
 * Log captures. All tests share the "Game" xUnit collection, so they never run in parallel against
 * the same static state.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Game")]
public class MenuTests : GameTest
{
    /// <summary>
    /// A getter rather than a stored field, so each access reads Scenes.ui again and follows the
    /// controller of whichever scene was built last.
    /// </summary>
    static uiController ui { get { return Scenes.ui; } }

    /// <summary>
    /// Presses and releases a key with one frame after each edge, so Update sees the key held and
    /// then up. Two calls in a row therefore count as two separate presses.
    /// </summary>
    static void Key(KeyCode key)
    {
        EngineDriver.SetKey(key, true);
        Frames(1);
        EngineDriver.SetKey(key, false);
        Frames(1);
    }

    // What the engine logs while the action runs.
    static string Log(Action action)
    {
        // The previous error writer is kept so the finally below can put it back even if the
        // action throws; otherwise later tests would keep writing into this buffer.
        TextWriter before = Console.Error;
        StringWriter log = new StringWriter();
        Console.SetError(log);
        try { action(); } finally { Console.SetError(before); }
        return log.ToString();
    }

    [Fact]
    public void A5_PauseAndScreens()
    {
        BootToLevel();
        // Scene index kept so the restart further down can be checked to reload this same level.
        int level = EngineDriver.activeScene;
        ui.HideTitleCard();
        // The first music layer is captured before pausing so the same source can be checked to
        // stop and resume.
        AudioSource music = EngineDriver.FindAll<MusicManager>()[0].layers[0];
        // Opening the pause menu disables input, stops the music, shows the pause menu and hides
        // the level HUD.
        Key(KeyCode.Escape);
        Assert.True(GameController.GetInputDisabled());
        Assert.False(music.isPlaying);
        Assert.Equal(1, ui.levelPauseMenu.alpha);
        Assert.Equal(0, ui.level.alpha);
        ui.ShowSettingsScreen();
        Frames(20);
        Assert.Equal(1, ui.settings.alpha);
        Assert.Equal(0, ui.levelPauseMenu.alpha);
        // Escape from the settings screen goes back to the pause menu instead of leaving pause.
        Key(KeyCode.Escape);
        Frames(20);
        Assert.Equal(0, ui.settings.alpha);
        Assert.Equal(1, ui.levelPauseMenu.alpha);
        ui.ShowSupportScreen();
        Frames(20);
        // Opening pictures while support is shown replaces support, as the alphas below check.
        ui.ShowPicturesScreen();
        Frames(20);
        Assert.Equal(0, ui.support.alpha);
        Assert.Equal(1, ui.pictures.alpha);
        ui.ShowPicturesScreen(false);
        Frames(20);
        // With pictures closed, Escape leaves pause: input comes back, the music plays again, and
        // the HUD returns.
        Key(KeyCode.Escape);
        Assert.False(GameController.GetInputDisabled());
        Assert.True(music.isPlaying);
        Assert.Equal(1, ui.level.alpha);
        Assert.Equal(0, ui.levelPauseMenu.alpha);
        // Compared by reference: a restart must create a new GameController even though the scene
        // index stays the same.
        GameController before = GameController.GetInstance();
        ui.RestartLevel();
        Frames(90);
        Assert.Equal(level, EngineDriver.activeScene);
        Assert.NotEqual(before, GameController.GetInstance());
        ui.HideTitleCard();
        ui.LoadLevelSelect();
        Frames(90);
        Assert.Equal(uiController.LEVEL_SELECT_IDX, EngineDriver.activeScene);
        // Leaving the level for level select must destroy the level's FXMachine.
        Assert.Empty(EngineDriver.FindAll<FXMachine>());
        Assert.Contains("Quit", Log(ui.ExitGame));
    }

    // Sets a settings toggle the way its button does: the toggle is selected, then the handler runs.
    static void Toggle(GameObject toggle, Action handler)
    {
        ui.eventSystem.SetSelectedGameObject(toggle);
        handler();
    }

    static bool Shows(GameObject toggle, bool on)
    {
        // Child 0 is the graphic for "on" and child 1 the one for "off". The result is true only
        // when exactly the expected one is active: Shows(t, false) needs child 0 inactive and
        // child 1 active.
        return toggle.transform.GetChild(0).gameObject.activeSelf == on && toggle.transform.GetChild(1).gameObject.activeSelf == !on;
    }

    [Fact]
    public void A6_Settings()
    {
        Scenes.Build(0);
        Frames(2);
        // Defaults on a fresh save: music and effects on, performance mode and auto-skip off.
        Assert.True(Shows(ui.musicToggle, true) && Shows(ui.sfxToggle, true));
        Assert.True(Shows(ui.powerSettingsToggle, false) && Shows(ui.autoSkipCutscenesToggle, false));
        Toggle(ui.musicToggle, ui.ToggleMusicEnabled);
        Toggle(ui.sfxToggle, ui.ToggleSFXEnabled);
        Toggle(ui.powerSettingsToggle, ui.TogglePerformance);
        Toggle(ui.autoSkipCutscenesToggle, ui.ToggleAutoSkipCutscenes);
        // Every toggle flips both its graphic and the matching GlobalController flag.
        Assert.True(Shows(ui.musicToggle, false) && Shows(ui.sfxToggle, false));
        Assert.True(Shows(ui.powerSettingsToggle, true) && Shows(ui.autoSkipCutscenesToggle, true));
        Assert.False(GlobalController.musicEnabled || GlobalController.sfxEnabled);
        Assert.True(GlobalController.performanceMode && GlobalController.skipCutscenes);
        ui.ShowSettingsScreen(false);

        // The statics are forced back to their defaults after the reset. The checks after the next
        // Build can only pass if the choices were reloaded from the save folder, not left over in
        // memory.
        EngineDriver.Reset(saveFolder);
        GlobalController.musicEnabled = GlobalController.sfxEnabled = true;
        GlobalController.performanceMode = GlobalController.skipCutscenes = false;
        Scenes.Build(0);
        Frames(2);
        Assert.False(GlobalController.musicEnabled || GlobalController.sfxEnabled);
        // The reloaded performance choice also counts as a manual one.
        Assert.True(GlobalController.performanceMode && GlobalController.performanceModeManual && GlobalController.skipCutscenes);
        Assert.True(Shows(ui.musicToggle, false) && Shows(ui.sfxToggle, false));
        Assert.True(Shows(ui.powerSettingsToggle, true) && Shows(ui.autoSkipCutscenesToggle, true));
        // A manual choice outlasts the automatic switch-off after slow frames.
        GlobalController.SetPerformanceAuto(false);
        Assert.True(GlobalController.performanceMode);
    }

    static void Drag(float fromY, float toY)
    {
        // Moves the held mouse in 11 steps at x 540. For example, 1200 to 600 visits 1200, 1140,
        // and so on down to 600. The button is released at the end, and 30 frames let the swiper
        // settle.
        for (int i = 0; i <= 10; i++)
        {
            EngineDriver.SetMouse(new Vector3(540, fromY + (toY - fromY) * i / 10, 0), true);
            Frames(1);
        }
        EngineDriver.SetMouse(new Vector3(540, toY, 0), false);
        Frames(30);
    }

    static CanvasGroup Bubble(LevelSelectManager select, int world, int level, int state)
    {
        // Walks canvases[world], then its child 1, then the level's child, then the state's child.
        // The CanvasGroup alpha there shows which state image of that level is visible.
        return select.canvases[world].transform.GetChild(1).GetChild(level).GetChild(state).GetComponent<CanvasGroup>();
    }

    [Fact]
    public void A7_LevelSelect()
    {
        // Saved: level 3 of world 1 reached, the level select to open.
        PlayerPrefs.SetInt(GlobalController.UNLOCKED_LEVEL_KEY, 9);
        PlayerPrefs.SetInt(GlobalController.LEVEL_KEY, uiController.LEVEL_SELECT_IDX);
        GlobalController.currentWorld = 0;
        BootToLevel();
        Assert.Equal(uiController.LEVEL_SELECT_IDX, EngineDriver.activeScene);
        LevelSelectManager select = EngineDriver.FindAll<LevelSelectManager>()[0];
        LevelSelectSwiper swiper = EngineDriver.FindAll<LevelSelectSwiper>()[0];
        // Rest depth of the swiper quad, kept so the return to world 1 can be checked to put it
        // back.
        float rest = swiper.quad1.transform.position.z;
        Text[] titles = select.canvases[1].GetComponentsInChildren<Text>(true);
        Assert.Equal(("World 1", "Chapter 1"), (titles[0].text, titles[1].text));
        // The locked-world overlay sits under world 2's canvas.
        Assert.Same(select.canvases[2].transform, select.lockedWorldCanvasGroup.transform.parent);
        Assert.Equal(1, Bubble(select, 0, 3, 2).alpha);
        Assert.Equal((1f, 0f), (Bubble(select, 1, 1, 2).alpha, Bubble(select, 1, 1, 1).alpha));
        Assert.Equal((1f, 0f), (Bubble(select, 1, 2, 1).alpha, Bubble(select, 1, 2, 2).alpha));
        Assert.Equal(1, Bubble(select, 1, 3, 0).alpha);
        Assert.Equal(1, Bubble(select, 2, 0, 0).alpha);
        // On world 0 the down arrow is hidden.
        Assert.Equal(0, select.downArrow.alpha);
        // Index 0 holds the world music and index 2 the ambience. Both are named after the current
        // world.
        Assert.Equal(("WorldMusic0", "WorldAmbience0"), (select.audioSources[0].clip.name, select.audioSources[2].clip.name));

        // An upward drag moves to world 1 and swaps both clips; the new music is playing at nearly
        // full volume.
        Drag(1200, 600);
        Assert.Equal(1, LevelSelectManager.GetCurrentWorld());
        Assert.Equal(("WorldMusic1", "WorldAmbience1"), (select.audioSources[0].clip.name, select.audioSources[2].clip.name));
        Assert.True(select.audioSources[0].isPlaying && select.audioSources[0].volume > 0.9f);
        Assert.Equal(1, select.canvases[1].transform.GetChild(1).GetComponent<CanvasGroup>().alpha);
        // The arrow goes on to the locked world and no further.
        swiper.MoveToNextWorld();
        Frames(30);
        swiper.MoveToNextWorld();
        Frames(30);
        Assert.Equal(2, LevelSelectManager.GetCurrentWorld());
        // At the locked world the up arrow fades to zero (checked to 2 decimals), and that world's
        // level group is switched off.
        Assert.Equal(0, select.upArrow.alpha, 2);
        Assert.False(select.canvases[2].transform.GetChild(1).gameObject.activeSelf);
        swiper.MoveToPreviousWorld();
        Frames(30);
        Assert.Equal(1, LevelSelectManager.GetCurrentWorld());
        Assert.Equal(rest, swiper.quad1.transform.position.z, 4);   // back at its rest depth

        // The music must fade out before the scene changes, so its volume is read after 40 frames
        // and the scene only 5 frames later.
        select.LoadLevel(8);
        Frames(40);
        Assert.Equal(0, select.audioSources[0].volume);
        Frames(5);
        Assert.Equal(8, EngineDriver.activeScene);
    }

    [Fact]
    public void A7_MenuCameraWorldPanels()
    {
        MainMenuCam cam = Scenes.Make("MenuCam").AddComponent<MainMenuCam>();
        // Three camera positions at x 0, 5 and 10. Worlds 0 and 1 are unlocked and world 2 is
        // locked; only the first forest bubble is unlocked.
        for (int i = 0; i < 3; i++)
        {
            cam.CAM_POSITION[i] = Scenes.Make("Position" + i, null, false, true);
            cam.CAM_POSITION[i].transform.position = new Vector3(5 * i, 1, 0);
            cam.TABLEAUS[i] = Scenes.Make("Tableau" + i, null, false, true);
            cam.WORLD_NAMES[i] = "World " + i;
        }
        cam.CAM_POSITION = new[] { cam.CAM_POSITION[0], cam.CAM_POSITION[1], cam.CAM_POSITION[2] };
        cam.worldUnlockedStates = new[] { true, true, false };
        cam.WorldName = Scenes.Make("WorldName", null, true, true).AddComponent<Text>();
        cam.ChapterName = Scenes.Make("ChapterName", null, true, true).AddComponent<Text>();
        cam.WorldUI = Scenes.Make("WorldUI", null, true, true).AddComponent<CanvasGroup>();
        cam.LockedUI = Scenes.Make("LockedUI", null, true, true).AddComponent<CanvasGroup>();
        cam.shadowRight = (RectTransform)Scenes.Make("Shadow", null, true, true).transform;
        cam.forestLevels = new[] { Scenes.Make("Bubble0", null, false, true).AddComponent<SelectLevel>(), Scenes.Make("Bubble1", null, false, true).AddComponent<SelectLevel>() };
        cam.forestLevels[0].isLevelUnlocked = true;
        Scenes.Activate(cam);
        Frames(1);
        // On activation the camera starts at position 1 showing "World 1", with the world panel
        // visible and the locked panel hidden.
        Assert.Equal(new Vector3(5, 1, 0), cam.transform.position);
        Assert.Equal(("World 1", 1f, 0f), (cam.WorldName.text, cam.WorldUI.alpha, cam.LockedUI.alpha));
        // Right does not move the camera at once. The shadow's anchor moves first, and after 15
        // frames world 2 is shown with the locked panel and the shadow anchor back at 1.
        Key(KeyCode.RightArrow);
        Assert.Equal(new Vector3(5, 1, 0), cam.transform.position);
        Assert.True(cam.shadowRight.anchorMin.x < 1);
        Frames(15);
        Assert.Equal(("World 2", 0f, 1f), (cam.WorldName.text, cam.WorldUI.alpha, cam.LockedUI.alpha));
        Assert.Equal(1, cam.shadowRight.anchorMin.x);
        // A second Right at the last position leaves the index at 2.
        Key(KeyCode.RightArrow);
        Frames(15);
        Assert.Equal(2, cam.currentCameraPosition);
        Key(KeyCode.LeftArrow);
        Assert.Equal(new Vector3(5, 1, 0), cam.transform.position);
        // The settings button shows world 0's name with its panel visible.
        cam.SettingsButtonClick();
        Assert.Equal(("World 0", 1f), (cam.WorldName.text, cam.WorldUI.alpha));
        // Entering a world hides tableau 0 and the world panel. The bubbles keep the unlock states
        // set above.
        cam.EnterWorld();
        Assert.False(cam.TABLEAUS[0].activeSelf);
        Assert.Equal(0, cam.WorldUI.alpha);
        Assert.True(cam.forestLevels[0].GetLevelUnlocked() && !cam.forestLevels[1].GetLevelUnlocked());
    }

    [Fact]
    public void A8_Paywall()
    {
        // A stored paid value of 1 makes GlobalController.paid true at boot and hides the codeless
        // buy button on the paywall.
        PlayerPrefs.SetInt(GlobalController.PAID_KEY, 1);
        Scenes.Build(0);
        Frames(1);
        Assert.True(GlobalController.paid);
        UnityEngine.SceneManagement.SceneManager.LoadScene(uiController.PAYWALL_IDX);
        Frames(2);
        PaywallController paywall = EngineDriver.FindAll<PaywallController>()[0];
        Assert.False(paywall.codelessBuyButton.activeSelf);
        // SetPaid(false) writes 0 to the save and stays on the paywall scene.
        paywall.SetPaid(false);
        Frames(2);
        Assert.Equal(uiController.PAYWALL_IDX, EngineDriver.activeScene);
        Assert.Equal(0, PlayerPrefs.GetInt(GlobalController.PAID_KEY));
        // A failed Pay is seen only in the log. Three frames later the game is unpaid, in level
        // select, with no SoundManager.
        Assert.Contains("Unable to pay", Log(paywall.Pay));
        Frames(3);
        Assert.False(GlobalController.paid);
        Assert.Equal(uiController.LEVEL_SELECT_IDX, EngineDriver.activeScene);
        Assert.Empty(EngineDriver.FindAll<SoundManager>());
        // After a reset the unpaid state is read back from the save.
        EngineDriver.Reset(saveFolder);
        Scenes.Build(0);
        Assert.False(GlobalController.paid);
    }

    [Fact]
    public void A9_DebugAndReceipt()
    {
        Scenes.Build(0);
        Frames(1);
        // Outside debug mode a receipt request writes nothing to the debug text.
        ui.GetAppReceipt();
        Assert.Equal("", ui.debugText.text);
        // The hidden button gives way to the debug-mode and receipt buttons.
        ui.ShowDebugButton();
        Assert.False(ui.secretButton.activeSelf);
        Assert.True(ui.debugModeButton.activeSelf && ui.appReceiptButton.activeSelf);
        ui.EnableDebugMode();
        Assert.True(FeatureFlags.DEBUG);
        // In debug mode each failed receipt request appends one line.
        ui.GetAppReceipt();
        ui.GetAppReceipt();
        Assert.Equal("App receipt failed\nApp receipt failed\n", ui.debugText.text);
        // A second EnableDebugMode turns debug off. The earlier receipt lines remain at the start
        // of the text after SetDebugText.
        ui.EnableDebugMode();
        uiController.SetDebugText("x");
        Assert.False(FeatureFlags.DEBUG);
        Assert.StartsWith("App receipt failed", ui.debugText.text);
    }

    [Fact]
    public void A10_ReviewPrompt()
    {
        BootToLevel();
        ui.HideTitleCard();
        uiController.ShowReviewPrompt();
        Assert.True(GameController.GetInputDisabled());
        Assert.Equal(1, ui.requestReview.alpha);
        // Declining closes the prompt and gives input back, but stores no "GotReview" key, so the
        // prompt may return.
        ui.dontReview();
        Assert.False(GameController.GetInputDisabled());
        Assert.Equal(0, ui.requestReview.alpha);
        Assert.False(PlayerPrefs.HasKey("GotReview"));
        uiController.ShowReviewPrompt();
        // Opting out stores "GotReview" as 1.
        ui.stopReviewRequests();
        Assert.False(GameController.GetInputDisabled());
        Assert.Equal(0, ui.requestReview.alpha);
        Assert.Equal(1, PlayerPrefs.GetInt("GotReview"));
        // The key is cleared so the next check shows that doReview sets it by itself.
        PlayerPrefs.DeleteKey("GotReview");
        uiController.ShowReviewPrompt();
        // Apart from the logged OpenURL line, reviewing closes the prompt and stores "GotReview"
        // like opting out.
        Assert.Contains("OpenURL market://details?id=com.example.whereshadowsslumber", Log(ui.doReview));
        Assert.False(GameController.GetInputDisabled());
        Assert.Equal(0, ui.requestReview.alpha);
        Assert.Equal(1, PlayerPrefs.GetInt("GotReview"));
    }

    [Fact]
    public void A11_EndScreen()
    {
        BootToLevel();
        EndController end = Scenes.Activate(Scenes.Make("EndController").AddComponent<EndController>());
        Assert.Contains("OpenURL https://example.com", Log(() => end.OpenUrl("https://example.com")));
        // Playing again goes to level select and destroys every world-scoped manager checked
        // below.
        end.PlayAgain();
        Frames(2);
        Assert.Equal(uiController.LEVEL_SELECT_IDX, EngineDriver.activeScene);
        Assert.Empty(EngineDriver.FindAll<SoundManager>());
        Assert.Empty(EngineDriver.FindAll<FXMachine>());
        Assert.Empty(EngineDriver.FindAll<BreathManager>());
        Assert.Empty(EngineDriver.FindAll<TerrainManager>());
        Assert.Empty(EngineDriver.FindAll<PoolManager>());
    }

    static GameObject Flagged(FeatureFlags.featureFlag flag, bool enableForFlag)
    {
        // The flag and mode are set before Activate, so the component's check on activation
        // already sees them. The GameObject is returned for activeSelf checks.
        DisableForFeatureFlag d = Scenes.Make(flag.ToString()).AddComponent<DisableForFeatureFlag>();
        d.flag = flag;
        d.enableForFlag = enableForFlag;
        return Scenes.Activate(d).gameObject;
    }

    [Fact]
    public void A12_FeatureFlags()
    {
        // In this build STANDALONE is on and PAYWALL and DEBUG are off. With enableForFlag true an
        // object stays only when its flag is on; with false the rule is inverted.
        Assert.True(FeatureFlags.ff(FeatureFlags.featureFlag.STANDALONE));
        Assert.False(FeatureFlags.ff(FeatureFlags.featureFlag.PAYWALL) || FeatureFlags.ff(FeatureFlags.featureFlag.DEBUG));
        Assert.True(Flagged(FeatureFlags.featureFlag.STANDALONE, true).activeSelf);
        Assert.False(Flagged(FeatureFlags.featureFlag.PAYWALL, true).activeSelf);
        Assert.True(Flagged(FeatureFlags.featureFlag.PAYWALL, false).activeSelf);
        GameObject debugOnly = Flagged(FeatureFlags.featureFlag.DEBUG, true);
        Assert.False(debugOnly.activeSelf);
        FeatureFlags.toggleDebug();
        Assert.True(FeatureFlags.ff(FeatureFlags.featureFlag.DEBUG));
        // With debug on, the object can be switched on again and stays on.
        debugOnly.SetActive(true);
        Assert.True(debugOnly.activeSelf);
        FeatureFlags.toggleDebug();
        // After debug is turned off, a disable and enable cycle makes the object switch itself
        // off, so the flag is checked again on each enable.
        debugOnly.SetActive(false);
        debugOnly.SetActive(true);
        Assert.False(debugOnly.activeSelf);

        GlobalController.performanceMode = false;
        // The component leaves its object inactive while performanceMode is false and active while
        // it is true.
        Assert.False(Scenes.Activate(Scenes.Make("Fancy").AddComponent<HighQualityOnly>()).gameObject.activeSelf);
        GlobalController.performanceMode = true;
        Assert.True(Scenes.Activate(Scenes.Make("Fancy").AddComponent<HighQualityOnly>()).gameObject.activeSelf);
    }
}
