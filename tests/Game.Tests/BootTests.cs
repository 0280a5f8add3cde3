/*
 * Drives the game's boot and level flow through the engine driver, then checks the static
 * controller state, the UI and the order of scene loads. The constructor wraps the scene builder
 * so that each index it is asked to build is appended to `loaded` before the scene is built. A
 * direct Scenes.Build call, as for scene 0, goes around the builder and is not recorded. Tests
 * advance time with Frames and drive the mouse, then read GlobalController, GameController and
 * Scenes.ui. A3 installs its own builder, so it records no loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Boot and title, level and text lookups, the title card and level start, the level end.
public class BootTests : GameTest
{
    /// <summary>
    /// Scene indices in the order the builder received them; tests that only compare later loads
    /// clear it first.
    /// </summary>
    readonly List<int> loaded = new List<int>();

    public BootTests()
    {
        // This runs after the base constructor, so it replaces the plain Scenes.Build builder set
        // there.
        EngineDriver.sceneBuilder = i => { loaded.Add(i); Scenes.Build(i); };
    }

    /// <summary>
    /// Only alpha is checked, so a group at alpha 0 counts as hidden whatever its other flags are.
    /// </summary>
    static bool Shown(CanvasGroup group) { return group.alpha > 0; }

    static AudioSource Playing(string clip)
    {
        // Returns null when no playing source has a clip of that name; the clip check skips
        // sources that have no clip.
        return EngineDriver.FindAll<AudioSource>().FirstOrDefault(s => s.isPlaying && s.clip && s.clip.name == clip);
    }

    // Level 2 started from its title card, the player on the first tile.
    void StartFirstLevel()
    {
        BootToLevel();
        Scenes.ui.HideTitleCard();
        Frames(1);
    }

    [Fact]
    public void A1_BootAndTitle()
    {
        // These are written before scene 0 is built so the boot reads them; music being off shows
        // up below as a silent intro source and an inactive toggle mark.
        PlayerPrefs.SetInt(GlobalController.LEVEL_KEY, 8);
        PlayerPrefs.SetInt("MusicEnabled", 0);
        PlayerPrefs.SetInt("RequestedReview", 1);
        Scenes.Build(0);
        Frames(2);
        Assert.Equal(8, GlobalController.currentLevel);
        Assert.False(GlobalController.musicEnabled);
        Assert.True(GlobalController.requestedReview);
        Assert.True(Shown(Scenes.ui.tapToStart));
        Assert.Equal("Tap to Start", Scenes.ui.tapToStartTexts[0].text);
        Assert.Equal("Settings", Scenes.ui.settingsTexts[0].text);
        Assert.Equal("Settings", Scenes.ui.support.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Assert.Equal(0, Scenes.ui.introMusicAudioSource.volume);
        Assert.False(Scenes.ui.musicToggle.transform.GetChild(0).gameObject.activeSelf);
        Scenes.ui.EndSplashScreen();
        Frames(60);
        // The logo fades, the loading scene of world 1 loads and hands on to the saved level.
        Assert.Equal(new[] { 6, 8 }, loaded);
        Assert.Equal(8, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void A2_LevelAndTextLookups()
    {
        Scenes.Build(0);
        // Build index 9 is reported as world 1 named "Level 3" with levelNum 2, so here the name
        // and the number differ by one.
        GlobalController.LevelInfo level = GlobalController.GetLevelInfo(9);
        Assert.Equal(("World 1", 1, "Level 3", 2, false), (level.worldName, (int)level.worldNumber, level.levelName, level.levelNum, level.isCutscene));
        Assert.True(GlobalController.GetLevelInfo(5).isCutscene);
        Assert.True(GlobalController.GetLevelInfo(14).isCutscene);
        Assert.True(GlobalController.GetLevelInfo(56).isCutscene);
        Assert.Equal(7, GlobalController.GetLevelInfo(57).worldNumber);
        // Index 58 still returns an info with a null name, whereas the unknown text key at the end
        // throws.
        Assert.Null(GlobalController.GetLevelInfo(58).levelName);
        Assert.Equal("World 7", GlobalController.GetWorldName(7));
        Assert.Equal("Prelude", GlobalController.GetWorldSubtitle(0));
        Assert.Equal("Chapter 3", GlobalController.GetWorldSubtitle(3));
        Assert.Equal("Skip", GlobalController.GetAdditionalText("Skip"));
        Assert.False(string.IsNullOrEmpty(GlobalController.GetLoadingTip()));
        Assert.Throws<KeyNotFoundException>(() => GlobalController.GetAdditionalText("No such key"));
    }

    [Fact]
    public void A3_TitleCardAndLevelStart()
    {
        UI_RevealAfterSeconds started = null;
        // For scene 2 only, this adds a revealable OnStart object and lists it in triggerOnStart,
        // so `started` shows whether level start fired its triggers.
        EngineDriver.sceneBuilder = i =>
        {
            Scenes.Build(i);
            if (i != 2) return;
            CanvasGroup group = Scenes.Make("OnStart", null, true, true).AddComponent<CanvasGroup>();
            started = Scenes.Reveal(group);
            GameController.GetInstance().triggerOnStart = new[] { group.gameObject };
        };
        // The levelStart event is read from Console.Error; the finally block restores the original
        // writer even when an assertion fails.
        TextWriter log = Console.Error;
        StringWriter events = new StringWriter();
        Console.SetError(events);
        try
        {
            BootToLevel();
            uiController ui = Scenes.ui;
            Assert.True(Shown(ui.levelTitleCard));
            Assert.Equal("Level 1", ui.levelTitleCard.GetComponentsInChildren<UnityEngine.UI.Text>()[1].text);
            Assert.Equal("1 - Level 1", ui.pauseTitleTexts[1].text);
            Assert.Same(ui.numberTextures[0], ui.titlecardNumberImage.sprite);
            // Input stays disabled while the title card is up; hiding the card and running 30
            // frames re-enables both input and the player.
            Assert.True(GameController.GetInputDisabled());
            ui.HideTitleCard();
            Frames(30);
            Assert.False(GameController.GetInputDisabled() || GameController.GetPlayerDisabled());
            Assert.True(Shown(ui.level) && !Shown(ui.levelTitleCard));
            Assert.True(Playing("Music") && Playing("Music").volume > 0);
            Assert.True(started.GetIsFadingIn());
            Assert.Contains("levelStart", events.ToString());
        }
        finally { Console.SetError(log); }
    }

    [Fact]
    public void A4_LevelEndAndNextScene()
    {
        // Set before the level so the check after the scene change can show that moving to the
        // next scene clears it.
        GlobalController.performanceMode = true;
        StartFirstLevel();
        Frames(25);
        EngineDriver.Frame(0.2f);
        Click(TilePixel(0, 1));
        Frames(20);
        // Arriving on nodes[2] ends the level: input is disabled and the LevelComplete clip plays.
        Assert.Same(Scenes.nodes[2], Player.GetCurrentNode());
        Assert.True(GameController.GetInputDisabled());
        Assert.NotNull(Playing("LevelComplete"));
        // Waits at most 90 frames for the scene to leave index 2, so a load that never happens
        // fails the next assertion instead of hanging.
        for (int i = 0; i < 90 && SceneManager.GetActiveScene().buildIndex == 2; i++) Frames(1);
        Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
        Assert.False(string.IsNullOrEmpty(Scenes.ui.loadingTipTexts[0].text));
        Assert.False(GlobalController.performanceMode);
        Assert.Equal(3, PlayerPrefs.GetInt(GlobalController.LEVEL_KEY));

        // After a restart the game resumes at the level reached.
        EngineDriver.Reset(saveFolder);
        loaded.Clear();
        BootToLevel();
        Assert.Equal(new[] { 1, 3 }, loaded);
    }

    [Fact]
    public void A4_NextSceneSkipsCutscenes()
    {
        StartFirstLevel();
        GlobalController.skipCutscenes = true;
        // Cleared so that only the loads from the direct LoadScene(4) onward are compared.
        loaded.Clear();
        SceneManager.LoadScene(4);
        Frames(2);
        // The level is started and ended directly, without any play, to make the game choose the
        // next scene from 4.
        GameController.StartLevel();
        GameController.EndLevel();
        Frames(70);
        // 5 ends world 0 and 6 is world 1's loading slot: both are skipped.
        Assert.Equal(new[] { 4, 7 }, loaded);
    }
}
