using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class SoundTests : GameTest
{
    CutsceneManager cutscene;
    GameObject off, on;
    Light light;
    Renderer painted;

    static AudioSource Playing(string clip) { return EngineDriver.FindAll<AudioSource>().FirstOrDefault(s => s && s.isPlaying && s.clip && s.clip.name == clip); }

    static GameObject Thing(string name, bool active = true) { GameObject go = Scenes.Make(name); go.SetActive(active); return go; }

    static CutsceneManager.Moment Moment(float time, CutsceneManager.CutsceneAction action, GameObject go, float value = 0, string text = "")
    {
        return new CutsceneManager.Moment { time = time, action = action, theObject = go, value = value, text = text };
    }

    // World 0's last scene (5), a cutscene: models, a light, and its moments.
    void Cutscene()
    {
        cutscene = Scenes.Make("CutsceneManager").AddComponent<CutsceneManager>();
        cutscene.models = Thing("Models");
        Scenes.Make("Model", cutscene.models.transform, false, true).AddComponent<Animator>();
        off = Thing("Off");
        on = Thing("On", false);
        GameObject lamp = Thing("Lamp");
        light = lamp.AddComponent<Light>();
        light.range = 5;
        cutscene.allWssLights = new[] { lamp.AddComponent<WssLight>() };
        cutscene.allPFXs = new ParticleSystem[0];
        painted = Thing("Painted").AddComponent<Renderer>();
        ContinuingSound loop = Thing("Loop").AddComponent<ContinuingSound>();
        loop.duringSound = "Ambience";
        cutscene.cutsceneDuration = 2;
        cutscene.fadeOutTime = 1;
        cutscene.CutsceneMoments = new[] {
            Moment(0.1f, CutsceneManager.CutsceneAction.GO_TURN_OFF, off),
            Moment(0.2f, CutsceneManager.CutsceneAction.GO_TURN_ON, on),
            Moment(0.3f, CutsceneManager.CutsceneAction.LIGHT_RESIZE, lamp, 3),
            new CutsceneManager.Moment { time = 0.4f, action = CutsceneManager.CutsceneAction.MATERIAL_CHANGE, theObject = painted.gameObject, material = new Material((Shader)null) { name = "Night" } },
            Moment(0.5f, CutsceneManager.CutsceneAction.PLAY_SOUND, null, 0, "Music"),
            Moment(0.6f, CutsceneManager.CutsceneAction.TRIGGER, loop.gameObject) };
        Scenes.Activate(cutscene);
    }

    // Boot, then GlobalController.LoadLevel(5): the loading scene with the sound controllers, then the cutscene.
    void BootToCutscene()
    {
        EngineDriver.sceneBuilder = i => { if (i == 5) Cutscene(); else Scenes.Build(i); };
        Scenes.Build(0);
        Frames(2);
        GlobalController.LoadLevel(5);
        Frames(3);
    }

    [Fact]
    public void F1_Cutscene()
    {
        BootToCutscene();
        Assert.Equal(5, EngineDriver.activeScene);
        Frames(30);
        Assert.True(off.activeSelf);   // held on the title card
        Scenes.ui.HideTitleCard(true);
        Frames(20);
        Assert.False(off.activeSelf);
        Assert.True(on.activeSelf);
        Assert.Equal(3, light.range);
        Assert.Equal("Night (Instance)", painted.material.name);
        AudioSource music = Playing("Music");
        Assert.NotNull(music);
        Assert.True(Playing("Ambience").loop);

        Scenes.ui.PauseCutscene();
        Frames(30);
        Assert.False(music.isPlaying);
        Assert.Equal(0, cutscene.models.GetComponentInChildren<Animator>().speed);
        Scenes.ui.UnpauseCutscene();
        Frames(24);
        Assert.True(music.isPlaying);
        Frames(5);
        Assert.False(music.isPlaying);   // the rest of its second, not a new start

        CutsceneUI ui = Thing("CutsceneUI").AddComponent<CutsceneUI>();
        ui.FastForward();
        Frames(14);   // 0.93 s of cutscene: past its end, half faded
        ui.SlowDown();
        Assert.Equal(1, Time.timeScale);
        Assert.InRange(light.range, 1, 2);
        Frames(18);
        Assert.Equal(7, EngineDriver.activeScene);   // through world 1's loading scene
    }

    [Fact]
    public void F2_Sounds()
    {
        BootToLevel();
        Footstepper feet = Scenes.player.transform.GetChild(0).gameObject.AddComponent<Footstepper>();
        ContinuingSound hum = Thing("Hum").AddComponent<ContinuingSound>();
        hum.duringSound = "Ambience";
        hum.isPlaying = true;
        Scenes.ui.HideTitleCard();
        Frames(1);
        AudioSource tap = Playing("TapToStart");
        Assert.Equal(1, tap.volume);
        feet.DoFootstep(1);
        AudioSource step = EngineDriver.FindAll<AudioSource>().Single(s => s.isPlaying && s.spatialBlend == 1);
        Assert.Equal("Step", step.clip.name);
        Assert.Equal(3, step.maxDistance);
        Assert.True(Vector3.Distance(Scenes.player.transform.position + new Vector3(0.1f, 0, 0.11f), step.transform.position) < 1e-4);
        Frames(30);
        Assert.False(tap.isPlaying);

        int sources = EngineDriver.FindAll<AudioSource>().Length;
        GameController.EndLevel();
        AudioSource end = Playing("LevelComplete");
        Assert.Equal(sources, EngineDriver.FindAll<AudioSource>().Length);   // an ended one, back from the pool
        AudioSource loop = EngineDriver.FindAll<AudioSource>().First(s => s.isPlaying && s.loop && s.clip.name == "Ambience");
        Frames(30);
        Assert.InRange(loop.volume, 0.4f, 0.6f);   // halfway through the fade
        Assert.Equal(1, end.volume);               // the level-complete sound doesn't fade
        Frames(32);
        Assert.Equal(3, EngineDriver.activeScene);
        Assert.False(loop.isPlaying);   // taken back with the level
    }

    [Fact]
    public void F3_Music()
    {
        BootToLevel();
        AudioSource music = EngineDriver.FindAll<MusicManager>()[0].layers[0];
        Assert.False(music.isPlaying);
        Scenes.ui.HideTitleCard();
        Frames(60);
        Assert.True(music.isPlaying && music.loop);
        Assert.Equal(1, music.volume);
        Scenes.ui.SetLevelPaused(true);
        Frames(2);
        Assert.False(music.isPlaying);
        Scenes.ui.SetLevelPaused(false);
        Assert.True(music.isPlaying);
        GameController.EndLevel();
        Frames(30);
        Assert.InRange(music.volume, 0.4f, 0.6f);
    }

    // Each solved puzzle (a LevelProgress TriggeredObject) fades the next layer in, and untriggering
    // fades it out; the music setting mutes the layers and the title music.
    [Fact]
    public void F3_SolveStepsAndMusicSetting()
    {
        Scenes.Build(0);
        MusicManager music = Scenes.Make("MusicManager").AddComponent<MusicManager>();
        music.layers = new[] { music.gameObject.AddComponent<AudioSource>(), music.gameObject.AddComponent<AudioSource>() };
        Scenes.Activate(music);
        TriggeredObject puzzle = Thing("Puzzle").AddComponent<TriggeredObject>();
        puzzle.behavior = TriggeredObject.triggerBehavior.LevelProgress;
        puzzle.objectsToTrigger = new GameObject[0];
        Frames(1);
        MusicManager.StartMusic();
        Frames(60);
        Assert.Equal(new[] { 1f, 0 }, music.layers.Select(l => l.volume));
        ((Triggerable)puzzle).Trigger(null);
        Frames(61);
        Assert.Equal(new[] { 1f, 1 }, music.layers.Select(l => l.volume));
        ((Triggerable)puzzle).Untrigger(null);
        Frames(61);
        Assert.Equal(new[] { 1f, 0 }, music.layers.Select(l => l.volume));

        Scenes.ui.eventSystem.SetSelectedGameObject(Scenes.ui.musicToggle);
        Scenes.ui.ToggleMusicEnabled();
        Frames(1);
        Assert.Equal(0, music.layers[0].volume);
        EngineDriver.Reset(saveFolder);   // a restart with music off
        Scenes.Build(0);
        Frames(2);
        Assert.Equal(0, Scenes.ui.introMusicAudioSource.volume);
    }

    [Fact]
    public void F4_AmbienceAndLoops()
    {
        BootToLevel();
        Scenes.ui.HideTitleCard();
        Frames(60);
        AudioSource wind = Playing("Wind");
        Assert.True(wind.loop);
        Assert.Equal(1, wind.volume);
        Click(TilePixel(0, 0));
        Frames(3);
        AudioSource breath = Playing("Breath");
        Assert.True(breath.loop);
        Assert.InRange(breath.volume, 0.1f, 0.3f);   // fading in as the player walks
        Frames(60);
        Assert.False(breath.isPlaying);   // faded out (5 s a volume) once it stands, back in the pool
        GameController.EndLevel();
        FXMachine.SoundStream stream = EngineDriver.FindAll<FXMachine>()[0].soundDict["Wind"];
        stream.minVolume = stream.maxVolume = 0.5f;
        Frames(30);
        Assert.InRange(wind.volume, 0.4f, 0.6f);
        Frames(32);
        Assert.Equal(3, EngineDriver.activeScene);
        Assert.Equal(0, Playing("Wind").volume);   // fading in from silence
        Frames(60);
        Assert.Equal(0.5f, Playing("Wind").volume);   // back for the next level, at its new volume
    }

    // With no idle sound to be had, the breath still fades out within fadeOutTime and goes back.
    [Fact]
    public void F4_BreathFadesOutWithNoIdleSound()
    {
        BootToLevel();
        BreathManager manager = EngineDriver.FindAll<BreathManager>()[0];
        manager.idleSound = manager.recoverSound = "Nope";
        Scenes.ui.HideTitleCard();
        Click(TilePixel(0, 0));
        Frames(3);
        AudioSource breath = Playing("Breath");
        Frames(90);
        Assert.False(breath.isPlaying);
    }

    // Triggered on, the loop eases in; triggered off, it eases out, then stops and goes back to the
    // pool; switched off, it goes back at once.
    [Fact]
    public void F4_ContinuingSoundFadesOutAndStops()
    {
        BootToLevel();
        ContinuingSound hum = Thing("Hum").AddComponent<ContinuingSound>();
        hum.duringSound = "ButtonPress";
        hum.endSound = "CloseMenu";
        hum.easeTime = 1;
        Frames(1);
        ((Triggerable)hum).Trigger(null);
        AudioSource loop = EngineDriver.FindAll<AudioSource>().Last(s => s.isPlaying && s.clip.name == "ButtonPress");
        Frames(15);
        Assert.InRange(loop.volume, 0.4f, 0.6f);
        Frames(16);
        Assert.Equal(1, loop.volume);
        ((Triggerable)hum).Untrigger(null);
        Assert.NotNull(Playing("CloseMenu"));
        Frames(15);
        Assert.InRange(loop.volume, 0.4f, 0.6f);
        Frames(16);
        Assert.False(loop.isPlaying);
        Assert.Same(loop, SoundManager.GetBlankAudioSource());
        // Switched off while playing, it stops at once: Update no longer runs to fade it.
        ((Triggerable)hum).Trigger(null);
        loop = Playing("ButtonPress");
        hum.gameObject.SetActive(false);
        Assert.False(loop.isPlaying);
        Assert.Same(loop, SoundManager.GetBlankAudioSource());
        // Switched on again while it eases out, it hands the fading source back first.
        hum.gameObject.SetActive(true);
        ((Triggerable)hum).Trigger(null);
        ((Triggerable)hum).Untrigger(null);
        Frames(5);
        ((Triggerable)hum).Trigger(null);
        Assert.Single(EngineDriver.FindAll<AudioSource>(), s => s.isPlaying && s.clip.name == "ButtonPress");
    }

    // A sound the cutscene's thunk sets up waits for the title card to go; skipping loads the next
    // world's loading scene with fresh controllers.
    [Fact]
    public void F1_SkipWithThunkSound()
    {
        BootToCutscene();
        cutscene.models.AddComponent<CutsceneSoundThunk>().PlaySound("OpenMenu");
        Frames(2);
        Assert.Null(Playing("OpenMenu"));
        Scenes.ui.HideTitleCard(true);
        AudioSource thunk = Playing("OpenMenu");
        Assert.NotNull(thunk);
        Scenes.ui.SkipCutscene();
        Frames(1);
        Assert.Equal(6, EngineDriver.activeScene);
        Assert.True(off.activeSelf);
        Assert.False(thunk);   // went with the world's SoundManager
    }

    [Fact]
    public void F2_UnknownSoundAndSfxSetting()
    {
        Scenes.Build(0);
        Frames(2);
        Scenes.ui.eventSystem.SetSelectedGameObject(Scenes.ui.sfxToggle);
        Scenes.ui.ToggleSFXEnabled();
        Scenes.ui.EndSplashScreen();
        Frames(60);
        Scenes.ui.HideTitleCard();
        Assert.Equal(0, Playing("TapToStart").volume);
        Frames(60);
        Assert.Null(Playing("Ambience"));   // the random stream holds while effects are off
        Assert.Null(SoundManager.PlaySound("Nope"));
    }
}
