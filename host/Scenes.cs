// The host example: builds the objects each scene of the game holds, as Unity would load them.
// Art and sounds are blank placeholders (a named clip with a length).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Scene indices that Build treats as loading scenes; the index is cast to byte before it is
    /// looked up here.
    /// </summary>
    static readonly byte[] loadingScenes = { 1, 6, 14, 21, 29, 36, 43, 50 };
    static readonly string[] sounds = { "LevelComplete", "TapToStart", "OpenMenu", "CloseMenu", "ButtonPress", "ButtonRelease", "Step", "Music", "Ambience", "Wind", "Breath" };

    /// <summary>
    /// Set by Boot, and by Level for the other three, so Program can reach the built objects; each
    /// Level build replaces player, nodes and exit.
    /// </summary>
    public static uiController ui;
    public static Player player;
    public static Node[] nodes;
    public static Trigger exit;

    /// <summary>
    /// Build picks the scene kind in this order: 0, any index in loadingScenes, the level-select
    /// index, the paywall index, and anything else becomes a level. An index that is both in
    /// loadingScenes and equal to one of the uiController indices is therefore built as a loading
    /// scene.
    /// </summary>
    public static void Build(int index)
    {
        if (index == 0) Boot();
        else if (Array.IndexOf(loadingScenes, (byte)index) >= 0) Loading();
        else if (index == uiController.LEVEL_SELECT_IDX) LevelSelect();
        else if (index == uiController.PAYWALL_IDX) Paywall();
        else Level();
    }

    // An inactive object: components added to it wake when Activate sets it active, after the
    // fields a scene would hold are set.
    public static GameObject Make(string name, Transform parent = null, bool ui = false, bool active = false)
    {
        // UI objects get a RectTransform from the start, since a component cannot swap the plain
        // Transform later.
        GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // The object is deactivated before any component is added, so Awake and OnEnable wait
        // until Activate. This is what lets callers fill public fields first.
        go.SetActive(active);
        // A root object keeps the default transform.
        if (!parent) return go;
        // After parenting, the child is moved to the parent's origin with the parent's rotation
        // and unit scale, whatever SetParent kept of its world placement.
        go.transform.SetParent(parent);
        go.transform.localPosition = Vector3.zero;
        go.transform.rotation = parent.rotation;
        go.transform.localScale = new Vector3(1, 1, 1);
        return go;
    }

    public static T Activate<T>(T component) where T : Component
    {
        // Activating the object wakes every component added while it was inactive, so their Awake
        // already sees the fields set before this call.
        component.gameObject.SetActive(true);
        return component;
    }

    /// <summary>
    /// Every clip is a blank placeholder with the given name and a length of 1.
    /// </summary>
    public static AudioClip Clip(string name) { return new AudioClip(name, 1); }

    static CanvasGroup Group(string name, Transform parent)
    {
        // Groups are created active, so they are live as soon as their parent is.
        return Make(name, parent, true, true).AddComponent<CanvasGroup>();
    }

    static Text[] Texts(Component parent, int count, string name)
    {
        Text[] texts = new Text[count];
        // All count texts share one name as siblings; Program.Screen lists them by their text, not
        // by name.
        for (int i = 0; i < count; i++) texts[i] = Make(name, parent.transform, true, true).AddComponent<Text>();
        return texts;
    }

    public static UI_RevealAfterSeconds Reveal(CanvasGroup group)
    {
        // The reveal component sits on the group's own object and is pointed at that same group.
        UI_RevealAfterSeconds reveal = group.gameObject.AddComponent<UI_RevealAfterSeconds>();
        reveal.appearingCanvasGroup = group;
        return reveal;
    }

    static GameObject Toggle(string name, Transform parent)
    {
        // A toggle is just an object with On and Off children; Program.Button selects it through
        // the event system before calling a toggle handler.
        GameObject toggle = Make(name, parent, true, true);
        Make("On", toggle.transform, true, true);
        Make("Off", toggle.transform, true, true);
        return toggle;
    }

    public static void Boot()
    {
        GlobalController global = Make("GlobalController").AddComponent<GlobalController>();
        // The level data is read from disk at boot, and File.ReadAllText throws if levelData.json
        // is missing from the streaming-assets folder.
        global.levelDataJson = new TextAsset(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "levelData.json")));
        // The purchaser shares the global controller's object and is assigned before that object
        // wakes.
        global.purchaser = global.gameObject.AddComponent<Purchaser>();
        Activate(global);

        // The UI root stays inactive until the last line, so every child built below stays
        // inactive in the hierarchy until uiController has all its fields.
        GameObject root = Make("UI", null, true);
        root.AddComponent<Canvas>();
        ui = root.AddComponent<uiController>();
        Transform t = root.transform;
        // The event system and the ghost canvas are roots outside the UI tree, so they wake at
        // once.
        ui.eventSystem = Make("EventSystem", null, false, true).AddComponent<EventSystem>();
        ui.ghostCanvas = Make("GhostCanvas", null, true, true).AddComponent<Canvas>();
        ui.overlayCanvas = Make("OverlayCanvas", t, true, true).AddComponent<Canvas>();
        ui.inGameUserInterface = Group("InGameUI", t);
        ui.inCutsceneUserInterface = Group("InCutsceneUI", t);
        // These four groups nest under InGameUI or InCutsceneUI, so Program.Visible also needs the
        // enclosing group's alpha before it shows them.
        ui.movingButtons = Group("MovingButtons", ui.inGameUserInterface.transform);
        ui.movingCutsceneButtons = Group("MovingCutsceneButtons", ui.inCutsceneUserInterface.transform);
        ui.level = Group("Level", ui.inGameUserInterface.transform);
        ui.levelPauseMenu = Group("LevelPauseMenu", ui.inGameUserInterface.transform);
        ui.cutscene = Group("Cutscene", ui.inCutsceneUserInterface.transform);
        ui.cutscenePauseMenu = Group("CutscenePauseMenu", ui.inCutsceneUserInterface.transform);
        ui.levelTitleCard = Group("LevelTitleCard", t);
        ui.cutsceneTitleCard = Group("CutsceneTitleCard", t);
        ui.support = Group("Support", t);
        ui.pictures = Group("Pictures", t);
        ui.settings = Group("Settings", t);
        ui.loadingTip = Group("LoadingTip", t);
        ui.tapToStart = Group("TapToStart", t);
        ui.requestReview = Group("RequestReview", t);
        ui.blackground = Group("Blackground", t);
        // Review request starts fully transparent, so Screen leaves it out until something raises
        // its alpha.
        ui.requestReview.alpha = 0;
        ui.logo = Reveal(Group("Logo", t));
        ui.screenCover = Reveal(Group("ScreenCover", t));
        // The screen cover also starts transparent.
        ui.screenCover.appearingCanvasGroup.alpha = 0;
        Reveal(ui.levelTitleCard);
        Reveal(ui.cutsceneTitleCard);
        Reveal(Group("LoadingIndicator", ui.loadingTip.transform));
        Reveal(ui.tapToStart);
        Texts(ui.levelTitleCard, 2, "Title");
        Texts(ui.cutsceneTitleCard, 2, "Title");
        ui.titlecardNumberImage = Make("Number", ui.levelTitleCard.transform, true, true).AddComponent<Image>();
        ui.numberTextures = new Sprite[7];
        // Seven sprites named Number1 to Number7 (i + 1), e.g. index 0 is Number1.
        for (int i = 0; i < ui.numberTextures.Length; i++) ui.numberTextures[i] = new Sprite { name = "Number" + (i + 1) };
        // Order matters here: the level pause menu's World and Level texts come first, then the
        // cutscene pause menu's.
        ui.pauseTitleTexts = new Text[] { Texts(ui.levelPauseMenu, 1, "World")[0], Texts(ui.levelPauseMenu, 1, "Level")[0], Texts(ui.cutscenePauseMenu, 1, "World")[0], Texts(ui.cutscenePauseMenu, 1, "Level")[0] };
        ui.levelSelectTexts = Texts(ui.levelPauseMenu, 1, "LevelSelect");
        ui.resetTexts = Texts(ui.levelPauseMenu, 1, "Reset");
        ui.settingsTexts = Texts(ui.levelPauseMenu, 1, "Settings");
        ui.exitTexts = Texts(ui.levelPauseMenu, 1, "Exit");
        ui.audioSettingsTexts = Texts(ui.settings, 1, "AudioSettings");
        ui.musicTexts = Texts(ui.settings, 1, "Music");
        ui.soundEffectsTexts = Texts(ui.settings, 1, "SoundEffects");
        ui.powerSettingsTexts = Texts(ui.settings, 1, "PowerSettings");
        ui.performanceTexts = Texts(ui.settings, 1, "Performance");
        ui.qualityTexts = Texts(ui.settings, 1, "Quality");
        ui.autoSkipCutscenesTexts = Texts(ui.settings, 1, "AutoSkipCutscenes");
        ui.musicToggle = Toggle("MusicToggle", ui.settings.transform);
        ui.sfxToggle = Toggle("SfxToggle", ui.settings.transform);
        ui.powerSettingsToggle = Toggle("PerformanceToggle", ui.settings.transform);
        ui.autoSkipCutscenesToggle = Toggle("AutoSkipToggle", ui.settings.transform);
        ui.loadingTipTexts = Texts(ui.loadingTip, 1, "Tip");
        ui.tapToStartTexts = Texts(ui.tapToStart, 1, "TapToStart");
        ui.skipTexts = Texts(ui.cutscene, 1, "Skip");
        ui.requestReviewTexts = Texts(ui.requestReview, 1, "Request");
        ui.doReviewTexts = Texts(ui.requestReview, 1, "Do");
        ui.dontReviewTexts = Texts(ui.requestReview, 1, "Dont");
        ui.stopReviewRequestTexts = Texts(ui.requestReview, 1, "Stop");
        Text support = Texts(ui.support, 1, "SupportTitle")[0];
        // The key is set while the UI root is still inactive, so the text component only wakes
        // with the root.
        support.gameObject.AddComponent<PopulatedText>().textKey = "Settings";
        // The debug text hangs under a Canvas rather than a CanvasGroup, so Program.Screen reads
        // it through ui.debugText instead of its group loop.
        ui.debugText = Texts(ui.overlayCanvas, 1, "Debug")[0];
        ui.secretButton = Make("SecretButton", t, true, true);
        // Debug-mode and receipt buttons are left inactive; only the secret button is active.
        ui.debugModeButton = Make("DebugModeButton", t, true);
        ui.appReceiptButton = Make("AppReceiptButton", t, true);
        ui.introMusicAudioSource = Make("IntroMusic", t, false, true).AddComponent<AudioSource>();
        ui.introMusicAudioSource.clip = Clip("IntroMusic");
        ui.introMusicAudioSource.gameObject.AddComponent<MusicAudioSource>();
        // Intro music starts before the UI wakes.
        ui.introMusicAudioSource.Play();
        // This wakes uiController together with every child built above.
        Activate(ui);
    }

    // A loading scene holds the controllers the levels of its world share; they outlive the scene.
    public static void Loading()
    {
        // The loading controller takes no fields, so it is created active.
        Make("LoadingSceneController", null, false, true).AddComponent<LoadingSceneController>();
        SoundManager sound = Make("SoundManager").AddComponent<SoundManager>();
        // Each name gets one Sound with the class defaults for volume and spatial blend. Every
        // name the other managers pass to SoundManager must be in this list, since unknown names
        // yield no source.
        sound.sounds = Array.ConvertAll(sounds, n => new SoundManager.Sound { name = n, clip = Clip(n) });
        Activate(sound);
        TerrainManager terrain = Make("TerrainManager").AddComponent<TerrainManager>();
        // A single Stone terrain, matching the terrain name Tile gives each node.
        terrain.terrains = new[] { new TerrainManager.TerrainType { name = "Stone", animatorParameter = "onStone", footstepSounds = new[] { "Step" } } };
        Activate(terrain);
        PoolManager pool = Make("PoolManager").AddComponent<PoolManager>();
        // The pool indices are the positions in feedback, e.g. 0 is Footprint, because
        // GetPooledObject takes an index, not a name.
        pool.pools = new GameObject[4];
        string[] feedback = { "Footprint", "ClickWalk", "ClickFail", "ClickWait" };
        for (int i = 0; i < pool.pools.Length; i++)
        {
            pool.pools[i] = Make(feedback[i], pool.transform, false, true);
            // Each pool holds one inactive child, such as Footprint0. With one child, nextIndex %
            // 1 is always 0, so every request hands out that same object restarted.
            Make(feedback[i] + "0", pool.pools[i].transform);
        }
        Activate(pool);
        FXMachine fx = Make("FXMachine").AddComponent<FXMachine>();
        // Ambience is enabled with a calm time of 1 to 2; Wind loops at volume 1. Both sound names
        // come from the sounds list above.
        fx.soundStreams = new[] { new FXMachine.SoundStream { name = "Ambience", enabled = true, soundList = new[] { "Ambience" }, minCalmTime = 1, maxCalmTime = 2 },
            new FXMachine.SoundStream { name = "Wind", loops = true, minVolume = 1, soundList = new[] { "Wind" } } };
        Activate(fx);
        BreathManager breath = Make("BreathManager").AddComponent<BreathManager>();
        // All four breath variants use the same Breath clip, and idle and recover reuse Step.
        breath.easySlowSound = breath.easyFastSound = breath.hardSlowSound = breath.hardFastSound = "Breath";
        breath.idleSound = breath.recoverSound = "Step";
        Activate(breath);
    }

    public static Camera MainCamera()
    {
        Camera cam = Make("Main Camera", null, false, true).AddComponent<Camera>();
        // Ten units above the origin, pitched 90 degrees about x, the camera looks straight down
        // onto the x-z grid.
        cam.transform.position = new Vector3(0, 10, 0);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        return cam;
    }

    // A tile of the grid at (x, z): its walk point, a click detector and four boundary markers.
    public static Node Tile(float x, float z, Trigger trigger = null)
    {
        // The name carries the coordinates, e.g. Tile(0, -1) is named Node 0,-1.
        GameObject go = Make("Node " + x + "," + z);
        // Tiles have no parent, so the world position is set directly.
        go.transform.position = new Vector3(x, 0, z);
        Node node = go.AddComponent<Node>();
        node.terrain = "Stone";
        node.trigger = trigger;
        node.comeFromNodes = new Node[0];
        node.comeFromTriggers = new Trigger[0];
        Make("Center", go.transform, false, true);
        GameObject click = Make("Click", go.transform, false, true);
        // The click collider is flattened to a tenth of the tile's height.
        click.transform.localScale = new Vector3(1, 0.1f, 1);
        click.AddComponent<Collider>();
        click.AddComponent<ClickDetector>();
        // Edges sit half a unit out on each side. Two tiles one unit apart share an edge point,
        // e.g. (0, 0) and (0, 1) both have one at z = 0.5, which Boundary.Connect needs to link
        // them.
        Vector3[] edges = { new Vector3(0.5f, 0, 0), new Vector3(-0.5f, 0, 0), new Vector3(0, 0, 0.5f), new Vector3(0, 0, -0.5f) };
        foreach (Vector3 edge in edges)
        {
            GameObject b = Make("Boundary", go.transform, false, true);
            b.transform.localPosition = edge;
            b.AddComponent<Boundary>();
        }
        // Activating the node wakes its boundaries with it. Their Awake finds the Node on the
        // parent, and their Start links neighbours once the node is active.
        return Activate(node);
    }

    // One small level: a column of three tiles, the player on the first, the exit on the last.
    public static void Level()
    {
        GameController game = Make("GameController").AddComponent<GameController>();
        game.allWssLights = new WssLight[0];
        game.disabledStreams = new string[0];
        // Both trigger lists share one empty array.
        game.triggerOnStart = game.triggerOnEnd = new GameObject[0];
        // The camera is assigned before the controller wakes.
        game.mainCam = MainCamera();
        Activate(game);
        MusicManager music = Make("MusicManager").AddComponent<MusicManager>();
        // One music layer only, so solving puzzles has no further layer to fade in.
        music.layers = new[] { Make("Music", music.transform, false, true).AddComponent<AudioSource>() };
        music.layers[0].clip = Clip("Music");
        Activate(music);
        // The exit trigger is active at once; with triggerLevelEnd set, reaching it ends the
        // level.
        exit = Make("Exit", null, false, true).AddComponent<Trigger>();
        exit.triggerLevelEnd = true;
        exit.triggeredObjects = new List<GameObject>();
        // Tiles run along z at -1, 0 and 1, so they link as a chain through edges at z = -0.5 and
        // z = 0.5, with the exit on the last.
        nodes = new[] { Tile(0, -1), Tile(0, 0), Tile(0, 1, exit) };
        GameObject body = Make("Player");
        // The body is placed on the first node before Player wakes at Activate.
        body.transform.position = nodes[0].GetPosition();
        player = body.AddComponent<Player>();
        Make("Model", body.transform, false, true).AddComponent<Animator>();
        Activate(player);
    }

    public static void LevelSelect()
    {
        LevelSelectManager select = Make("LevelSelectManager").AddComponent<LevelSelectManager>();
        select.mainCam = MainCamera();
        select.cam1 = Make("Cam1", null, false, true).AddComponent<Camera>();
        select.cam2 = Make("Cam2", null, false, true).AddComponent<Camera>();
        select.canvas = Make("Canvas", null, true, true).AddComponent<Canvas>();
        ((RectTransform)select.canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        select.shadowTriangle = Make("ShadowTriangle", select.canvas.transform, true, true);
        select.lockedWorldCanvasGroup = Group("LockedWorld", select.canvas.transform);
        select.upArrow = Group("UpArrow", select.canvas.transform);
        select.downArrow = Group("DownArrow", select.canvas.transform);
        select.screenCover = Reveal(Group("ScreenCover", select.canvas.transform));
        // Level bubbles per world; this array's length of eight fixes the count of world canvases,
        // musics, ambiences and shadow sounds.
        int[] levels = { 4, 7, 6, 7, 6, 6, 6, 7 };
        select.canvases = new GameObject[levels.Length];
        select.worldMusics = new AudioClip[levels.Length];
        select.worldAmbiences = new AudioClip[levels.Length];
        select.shadowSounds = new AudioClip[levels.Length];
        for (int w = 0; w < levels.Length; w++)
        {
            select.worldMusics[w] = Clip("WorldMusic" + w);
            select.worldAmbiences[w] = Clip("WorldAmbience" + w);
            select.shadowSounds[w] = Clip("Shadow" + w);
            GameObject world = select.canvases[w] = Make("World" + w, select.canvas.transform, true, true);
            world.AddComponent<alignQuadToCamera>().cam = select.mainCam;
            // Each world gets a Texts group with two titles, then a Buttons group.
            Texts(Group("Texts", world.transform), 2, "Title");
            CanvasGroup buttons = Group("Buttons", world.transform);
            // Level bubbles (locked, open, done), then the world's other buttons.
            for (int j = 0; j < 2 * levels[w] + 2; j++)
            {
                // The first levels[w] entries are levels, the rest world buttons, and numbering
                // runs on across both. For example, world 0 with 4 levels gives Level 1 to 4, then
                // WorldButton 5 to 10.
                GameObject bubble = Make((j < levels[w] ? "Level " : "WorldButton ") + (j + 1), buttons.transform, true, true);
                // Level bubbles get Locked, Open and Done states; world buttons get only Locked
                // and Open.
                for (int k = 0; k < (j < levels[w] ? 3 : 2); k++)
                {
                    GameObject state = Make(new[] { "Locked", "Open", "Done" }[k], bubble.transform, true, true);
                    state.AddComponent<CanvasGroup>();
                    state.AddComponent<Button>();
                }
            }
        }
        select.audioSources = new AudioSource[6];
        for (int i = 0; i < 5; i++) select.audioSources[i] = select.gameObject.AddComponent<AudioSource>();
        // The swiper gets the main camera and two quads that each face it.
        LevelSelectSwiper swiper = Make("Swiper", null, false, true).AddComponent<LevelSelectSwiper>();
        swiper.cam = select.mainCam;
        swiper.quad1 = Make("Quad1", null, false, true);
        swiper.quad2 = Make("Quad2", null, false, true);
        swiper.quad1.AddComponent<alignQuadToCamera>().cam = select.mainCam;
        swiper.quad2.AddComponent<alignQuadToCamera>().cam = select.mainCam;
        // The swiper's collider is scaled up a hundredfold.
        swiper.gameObject.AddComponent<Collider>().transform.localScale = new Vector3(100, 100, 100);
        Activate(select);
    }

    public static void Paywall()
    {
        PaywallController paywall = Make("Paywall").AddComponent<PaywallController>();
        // Both buy buttons are plain active UI objects with no components.
        paywall.buyButton = Make("BuyButton", null, true, true);
        paywall.codelessBuyButton = Make("CodelessBuyButton", null, true, true);
        Activate(paywall);
    }
}
