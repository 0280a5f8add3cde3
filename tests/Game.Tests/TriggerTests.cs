/*
 * Drives trigger components, and the objects they move, through frames of the test engine, mostly
 * by calling Trigger and Untrigger through the Triggerable interface and counting what Probe
 * objects receive. Helpers build a started level, bare triggers, probes and platforms that carry a
 * tile; walking tests click a tile's screen point and then wait. Frame counts are sized to the
 * durations in play: for example, a 0.5 s delay has not fired after 10 frames but has after 16.
 * Components are configured first and only then passed to Scenes.Activate.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Triggers and the objects they move.
[Collection("Game")]
public class TriggerTests : GameTest
{
    // Level 2 started from its title card, the player on the tile at (0,-1).
    static void StartLevel() { BootToLevel(); Scenes.ui.HideTitleCard(); Frames(1); }

    /// <summary>
    /// Tests fill in the returned component's fields before handing it to Scenes.Activate.
    /// </summary>
    static T Make<T>(string name, Transform parent = null) where T : Component, new() { return Scenes.Make(name, parent).AddComponent<T>(); }

    /// <summary>
    /// Its on and off counts are what the tests read after triggering and untriggering it.
    /// </summary>
    static Probe NewProbe() { return Scenes.Make("Probe", null, false, true).AddComponent<Probe>(); }

    static Trigger NewTrigger(params GameObject[] targets)
    {
        Trigger t = Make<Trigger>("Trigger");
        // The targets are copied into a new list; calling with none gives a trigger with no
        // targets, as the pause test uses.
        t.triggeredObjects = new List<GameObject>(targets);
        return t;
    }

    /// <summary>
    /// Sources without a clip are skipped by the clip check before the name is read.
    /// </summary>
    static int Playing(string clip) { return EngineDriver.FindAll<AudioSource>().Count(s => s.isPlaying && s.clip && s.clip.name == clip); }

    /// <summary>
    /// Thirty frames are enough for every walk in these tests to finish.
    /// </summary>
    static void WalkTo(float x, float z) { Click(TilePixel(x, z)); Frames(30); }

    // A platform whose first child carries a tile at (x, z) and moves to the targets; not yet active.
    static MovingObject Platform(float x, float z, params Vector3[] targets)
    {
        MovingObject m = Make<MovingObject>("Platform");
        // The tile sits under a child "Mover" at (x, 0, z) rather than on the platform itself, so
        // moving that child carries the tile.
        Transform mover = Scenes.Make("Mover", m.transform, false, true).transform;
        mover.localPosition = new Vector3(x, 0, z);
        Scenes.Tile(x, z).transform.SetParent(mover);
        m.targetPositions = targets.ToList();
        // Empty arrays give a platform with no sounds, no triggers and nothing scaled; a caller
        // may replace scaleOnMove afterwards.
        m.sounds = new string[0];
        m.triggers = m.scaleOnMove = new GameObject[0];
        return m;
    }

    [Fact]
    public void D1_Triggers()
    {
        StartLevel();
        TriggeredObject door = Make<TriggeredObject>("Door");
        // With nothing to trigger and the default behaviour, the door is expected to end up
        // inactive once triggered.
        door.objectsToTrigger = new GameObject[0];
        Scenes.Activate(door);
        TriggeredObject button = Make<TriggeredObject>("Button");
        button.behavior = TriggeredObject.triggerBehavior.Animation;
        button.animationName = "Press";
        button.objectsToTrigger = new GameObject[0];
        button.gameObject.AddComponent<Animator>();
        button.gameObject.AddComponent<MeshFilter>().mesh = new Mesh();
        // The button starts red; after the press its red channel is expected to be half the red's
        // grayscale, 0.299 / 2 = 0.1495 to four places.
        button.gameObject.AddComponent<RenderedObject>().renderProfile = new RenderedObject.RenderProfile(new Color(1, 0, 0), Color.white, Color.white, Color.white);
        Scenes.Activate(button);
        // The ResetDefaultLevel target is what sets the saved level key to the level-select index
        // checked last.
        Trigger trigger = NewTrigger(door.gameObject, Make<ResetDefaultLevel>("Reset").gameObject);
        trigger.buttonAnimation = button.gameObject;
        Scenes.Activate(trigger);
        // The trigger sits on the tile at (1, -1), so stepping onto that tile fires it.
        Node tile = Scenes.Tile(1, -1, trigger);
        Frames(1);
        WalkTo(1, -1);
        Assert.Equal(tile, Player.GetCurrentNode());
        Assert.False(door.gameObject.activeSelf);
        Assert.Equal("Press", button.GetComponent<Animator>().state);
        Assert.Equal(new Color(1, 0, 0).grayscale / 2, button.GetComponent<RenderedObject>().GetColor().r, 4);
        Assert.Equal(1, Playing("ButtonPress"));
        Assert.Equal(uiController.LEVEL_SELECT_IDX, PlayerPrefs.GetInt(GlobalController.LEVEL_KEY));
    }

    [Fact]
    public void Trigger_DelayAndRepeat()
    {
        Probe p = NewProbe(), q = NewProbe();
        Trigger delayed = NewTrigger(p.gameObject), repeat = NewTrigger(q.gameObject);
        // The delayed trigger waits 0.5 s before passing a Trigger on; the repeating one re-fires
        // every 1 s while running.
        delayed.delay = 0.5f;
        delayed.triggersMultiple = repeat.triggersMultiple = true;
        repeat.repeatTimer = 1;
        Triggerable d = Scenes.Activate(delayed), r = Scenes.Activate(repeat);
        Frames(1);
        d.Trigger(p.gameObject);
        Frames(10);
        // Nothing after 10 frames, one call after 16 more: the delay is being honoured.
        Assert.Equal(0, p.on);
        Frames(6);
        Assert.Equal(1, p.on);
        d.Trigger(p.gameObject);
        delayed.enabled = false;   // clears the pending delay
        delayed.enabled = true;
        Frames(20);
        // Twenty frames after re-enabling bring no second call, so the pending delayed trigger was
        // dropped.
        Assert.Equal(1, p.on);

        r.Trigger(q.gameObject);
        // A repeating trigger fires at once, then again after its 1 s timer, giving 2 by 45
        // frames.
        Assert.Equal(1, q.on);
        Frames(45);
        Assert.Equal(2, q.on);
        r.Trigger(q.gameObject);   // toggles the running repeat off
        Frames(40);
        Assert.Equal(2, q.on);
        r.Trigger(q.gameObject);
        Assert.Equal(3, q.on);
        repeat.gameObject.SetActive(false);
        repeat.gameObject.SetActive(true);
        Frames(40);
        // After the object is deactivated and reactivated, no repeat fires within 40 frames.
        Assert.Equal(3, q.on);
        r.Trigger(q.gameObject);   // toggles the repeat off
        Frames(40);
        Assert.Equal(3, q.on);
        r.Trigger(q.gameObject);
        Assert.Equal(4, q.on);
    }

    [Fact]
    public void Trigger_OnceOrManyAndUntrigger()
    {
        SoundManager sound = Make<SoundManager>("SoundManager");
        // Registering both button clips lets Playing count the press and release sounds.
        sound.sounds = new[] { "ButtonPress", "ButtonRelease" }.Select(n => new SoundManager.Sound { name = n, clip = Scenes.Clip(n) }).ToArray();
        Scenes.Activate(sound);
        Probe[] p = { NewProbe(), NewProbe(), NewProbe(), NewProbe(), NewProbe() };
        Trigger once = NewTrigger(p[0].gameObject), many = NewTrigger(p[1].gameObject), noUntrigger = NewTrigger(p[2].gameObject);
        // once untriggers but fires a single time; many untriggers and fires each time;
        // noUntrigger fires each time and ignores Untrigger. p[3] and p[4] act as the button
        // objects of once and many.
        once.untrigger = many.untrigger = many.triggersMultiple = noUntrigger.triggersMultiple = true;
        once.buttonAnimation = p[3].gameObject;
        many.buttonAnimation = p[4].gameObject;
        Triggerable[] t = { Scenes.Activate(once), Scenes.Activate(many), Scenes.Activate(noUntrigger) };
        Frames(1);
        for (int i = 0; i < 2; i++)
            foreach (Triggerable x in t) { x.Trigger(sound.gameObject); x.Untrigger(sound.gameObject); }
        // Pairs are (on, off) per probe: once (1, 1), many (2, 2), noUntrigger (2, 0), once's
        // button (1, 0) and many's button (2, 2) after two rounds of Trigger then Untrigger.
        Assert.Equal(new[] { 1, 1, 2, 2, 2, 0, 1, 0, 2, 2 }, p.SelectMany(x => new[] { x.on, x.off }));
        Assert.Equal(5, Playing("ButtonPress"));
        Assert.Equal(4, Playing("ButtonRelease"));
    }

    [Fact]
    public void Trigger_SkipsObjectWithoutTriggerable()
    {
        Probe p = NewProbe();
        // The first target has no Triggerable component; the probe after it still gets one Trigger
        // and one Untrigger, so the trigger moves past it instead of stopping.
        Trigger trigger = NewTrigger(new GameObject("NotTriggerable"), p.gameObject);
        trigger.untrigger = true;
        Triggerable t = Scenes.Activate(trigger);
        Frames(1);
        t.Trigger(p.gameObject);
        t.Untrigger(p.gameObject);
        Assert.Equal(new[] { 1, 1 }, new[] { p.on, p.off });
    }

    [Fact]
    public void Trigger_PlayerPauseAndLevelEnd()
    {
        StartLevel();
        Trigger pause = NewTrigger();
        pause.playerPauseTime = 1;
        // The pause tile at (1, -1) lies on the way from the start at (0, -1) to (2, -1).
        Scenes.Tile(1, -1, Scenes.Activate(pause));
        Scenes.Tile(2, -1);
        Frames(1);
        WalkTo(2, -1);   // stops on the pause tile, the rest of the way dropped
        Assert.True(GameController.GetPlayerDisabled());
        Frames(40);
        // The player is disabled while paused, enabled again within 40 frames, and still standing
        // on the pause tile.
        Assert.False(GameController.GetPlayerDisabled());
        Assert.Equal(new Vector3(1, 0, -1), Player.GetCurrentNode().transform.position);

        ((Triggerable)Scenes.exit).Trigger(pause.gameObject);   // only the player ends the level
        Assert.False(GameController.GetInputDisabled());
        ((Triggerable)Scenes.exit).Trigger(Scenes.player.gameObject);
        // Input stays enabled when something other than the player triggers the exit, and is
        // disabled once the player does.
        Assert.True(GameController.GetInputDisabled());
    }

    [Fact]
    public void TriggerOnAwake_EnableDisableInvert()
    {
        Probe p = NewProbe(), q = NewProbe();
        TriggerOnAwake plain = Make<TriggerOnAwake>("Plain"), inverted = Make<TriggerOnAwake>("Inverted");
        // The second target has no Triggerable, which must not keep the probe from being reached.
        plain.triggeredObjects = new[] { p.gameObject, new GameObject("NotTriggerable") };
        inverted.triggeredObjects = new[] { q.gameObject };
        inverted.invert = true;
        Scenes.Activate(plain);
        Scenes.Activate(inverted);
        plain.gameObject.SetActive(false);
        inverted.gameObject.SetActive(false);
        // Each probe gets exactly one Trigger and one Untrigger across activation and
        // deactivation, whether or not invert is set.
        Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { p.on, p.off, q.on, q.off });
    }

    [Fact]
    public void TriggerOnOccupy_ArriveAndLeave()
    {
        StartLevel();
        Probe p = NewProbe();
        TriggerOnOccupy occupy = Make<TriggerOnOccupy>("Occupy");
        occupy.triggeredObjects = new[] { p.gameObject };
        // nodes[1] is the tile at (0, 0) that the first walk reaches; only the player counts as
        // occupier, and triggersMultiple false allows one firing.
        occupy.node = Scenes.nodes[1];
        occupy.occupier = Scenes.player.gameObject;
        occupy.triggersMultiple = false;
        Scenes.Activate(occupy);
        WalkTo(0, 0);
        Assert.Equal(1, p.on);
        WalkTo(0, -1);
        Assert.Equal(1, p.off);
        WalkTo(0, 0);   // once only
        Assert.Equal(1, p.on);
    }

    [Fact]
    public void TriggerOnPathComplete_LinkAndUnlink()
    {
        Probe p = NewProbe();
        TriggerOnPathComplete path = Make<TriggerOnPathComplete>("Path");
        path.triggeredObjects = new[] { p.gameObject };
        path.firstNode = Scenes.Tile(0, 0);
        path.secondNode = Scenes.Tile(2, 0);
        Scenes.Activate(path);
        Frames(2);
        Assert.Equal(0, p.on);
        Node bridge = Scenes.Tile(1, 0);
        Frames(2);
        // Tiles (0, 0) and (2, 0) form no path until a tile appears at (1, 0) between them; the
        // trigger then fires, and removing the bridge untriggers it.
        Assert.Equal(1, p.on);
        bridge.gameObject.SetActive(false);
        Frames(2);
        Assert.Equal(new[] { 1, 1 }, new[] { p.on, p.off });
    }

    [Fact]
    public void TriggerOnPosition_LeaveAndArrive()
    {
        Probe p = NewProbe();
        TriggerOnPosition near = Make<TriggerOnPosition>("Near");
        near.transform.position = new Vector3(3, 0, 0);
        // The listed place is relative to the start (3, 0, 0), so in world space it is at x = 4.
        near.relativePositions = new List<Vector3> { new Vector3(1, 0, 0) };
        near.objectsToTrigger = new[] { p.gameObject };
        near.approximate = true;
        // approximate lets the 0.05 jitter count as staying put, and useLocal false compares world
        // positions.
        near.useLocal = false;
        Scenes.Activate(near);
        Frames(1);
        // Jitter under 0.1 is ignored; leaving a listed place (the start too) untriggers, reaching one triggers.
        foreach (float x in new[] { 3.05f, 4.05f, 4.1f, 3 }) { near.transform.position = new Vector3(x, 0, 0); Frames(1); }
        Assert.Equal(new[] { 2, 2 }, new[] { p.on, p.off });
    }

    [Fact]
    public void ChangeParent_ChildOrTriggerer()
    {
        StartLevel();
        Transform platform = new GameObject("Platform").transform, box = new GameObject("Box").transform;
        ChangeParent fixedChild = Make<ChangeParent>("Fixed"), triggerer = Make<ChangeParent>("Triggerer");
        fixedChild.child = box;
        // fixedChild always moves box, and Untrigger puts box back at the root; triggerer moves
        // whatever triggered it.
        fixedChild.newParent = triggerer.newParent = platform;
        triggerer.moveTriggerer = true;
        Triggerable f = Scenes.Activate(fixedChild), t = Scenes.Activate(triggerer);
        f.Trigger(null);
        Assert.Equal(platform, box.parent);
        f.Untrigger(null);
        Assert.Null(box.parent);
        t.Trigger(Scenes.player.gameObject);   // the player is left alone
        Assert.Null(Scenes.player.transform.parent);
        t.Trigger(box.gameObject);
        Assert.Equal(platform, box.parent);
    }

    [Fact]
    public void D2_TriggeredObjects()
    {
        StartLevel();
        // The platform tile starts at (2, 0), not linked to (0, 0), and moves to (1, 0) once
        // triggered.
        MovingObject platform = Scenes.Activate(Platform(2, 0, new Vector3(1, 0, 0)));
        Node carried = platform.GetComponentInChildren<Node>();
        Scenes.Tile(-1, -1, Scenes.Activate(NewTrigger(platform.gameObject)));
        Frames(1);
        Assert.False(carried.IsConnectedTo(Scenes.nodes[1]));
        WalkTo(-1, -1);
        Frames(30);
        Assert.Equal(new Vector3(1, 0, 0), carried.GetPosition());
        // At (1, 0) the carried tile links to (0, 0), so the player can walk onto it.
        Assert.True(carried.IsConnectedTo(Scenes.nodes[1]));
        WalkTo(1, 0);
        Assert.Equal(carried, Player.GetCurrentNode());
    }

    [Fact]
    public void MovingObject_BackOnceAndScale()
    {
        // start (3, 0) and end (0, 0) flank the tile's two positions, x = 2 and x = 1, so at each
        // position it touches only one of them.
        Node start = Scenes.Tile(3, 0), end = Scenes.Tile(0, 0);
        MovingObject platform = Platform(2, 0, new Vector3(1, 0, 0)), once = Platform(5, 5, new Vector3(6, 0, 5));
        ScalingLight scaling = Make<ScalingLight>("Light");
        scaling.gameObject.AddComponent<Light>().range = 10;
        scaling.gameObject.AddComponent<WssLight>();
        scaling.ratio = 2;
        platform.scaleOnMove = new[] { Scenes.Activate(scaling).gameObject };
        // With triggersOnce set, the Untrigger right after the Trigger is ignored, and the second
        // platform stays at its target (6, 0, 5).
        once.triggersOnce = true;
        Triggerable p = Scenes.Activate(platform), o = Scenes.Activate(once);
        Node carried = platform.GetComponentInChildren<Node>();
        Frames(1);
        p.Trigger(null);
        Frames(3);
        Assert.Empty(carried.GetNeighbors());   // unlinked while it moves
        Frames(30);
        Assert.Equal(new[] { end }, carried.GetNeighbors());
        Assert.Equal(8, scaling.GetComponent<WssLight>().range, 4);
        p.Untrigger(null);
        Frames(30);
        // Untrigger sends the tile back beside start and returns the light's range to its first
        // value of 10.
        Assert.Equal(new[] { start }, carried.GetNeighbors());
        Assert.Equal(10, scaling.GetComponent<WssLight>().range, 4);
        o.Trigger(null);
        o.Untrigger(null);
        Frames(30);
        Assert.Equal(new Vector3(6, 0, 5), once.GetComponentInChildren<Node>().GetPosition());
    }

    [Fact]
    public void MovingObject_ArrivesAfterTwoTiles()
    {
        Node end = Scenes.Tile(0, 0);
        // Moving from x = 3 to x = 1 crosses two tiles; 60 frames give it time to arrive and link
        // to (0, 0).
        MovingObject platform = Platform(3, 0, new Vector3(1, 0, 0));
        Triggerable p = Scenes.Activate(platform);
        Node carried = platform.GetComponentInChildren<Node>();
        Frames(1);
        p.Trigger(null);
        Frames(60);
        Assert.Equal(new[] { end }, carried.GetNeighbors());
    }

    [Fact]
    public void RotatingObject_TurnBackAndRelink()
    {
        Node east = Scenes.Tile(2, 0), north = Scenes.Tile(0, 2);
        RotatingObject rotator = Make<RotatingObject>("Rotator");
        // The arm's tile at (1, 0) turns about the rotator's origin; a quarter turn at speed 90
        // puts it at (0, 0, 1), beside north (0, 2) and away from east (2, 0).
        Scenes.Tile(1, 0).transform.SetParent(Scenes.Make("Arm", rotator.transform, false, true).transform);
        rotator.speed = 90;
        rotator.pingPong = true;
        Triggerable r = Scenes.Activate(rotator);
        Node arm = rotator.GetComponentInChildren<Node>();
        Frames(1);
        r.Trigger(null);
        Frames(31);
        Assert.True(arm.GetPosition() == new Vector3(0, 0, 1));
        Assert.Equal(new[] { north }, arm.GetNeighbors());
        r.Trigger(null);   // ping-pong turns back
        Frames(15);
        r.Untrigger(null);   // and again from half way
        Frames(16);
        // Fifteen frames back and sixteen forward again leave the arm once more at (0, 0, 1).
        Assert.True(arm.GetPosition() == new Vector3(0, 0, 1));
        r.Untrigger(null);
        Frames(31);
        // A full untrigger turns the arm back to its start beside east.
        Assert.Equal(new[] { east }, arm.GetNeighbors());
    }

    [Fact]
    public void RotatingObject_RetriggeredHandsItsSoundBackOnce()
    {
        SoundManager sound = Make<SoundManager>("SoundManager");
        sound.sounds = new[] { new SoundManager.Sound { name = "Step", clip = Scenes.Clip("Step") } };
        Scenes.Activate(sound);
        RotatingObject rotator = Make<RotatingObject>("Rotator");
        // The arm carries no tile; only the sound matters here.
        Scenes.Make("Arm", rotator.transform, false, true);
        rotator.speed = 90;
        rotator.duringSound = "Step";
        Triggerable r = Scenes.Activate(rotator);
        Frames(1);
        r.Trigger(null);
        Frames(15);
        r.Trigger(null);   // again while it turns
        Frames(90);
        // Once both turns end, no Step source is still playing, so retriggering mid-turn left no
        // second source running.
        Assert.Equal(0, Playing("Step"));
        // A source taken from the pool now stays with its taker.
        AudioSource held = SoundManager.GetAudioSource("Step");
        Frames(1);
        Assert.NotSame(held, SoundManager.GetAudioSource("Step"));
    }

    /// <summary>
    /// Builds a TriggeredObject with the given behaviour and targets; it is not yet active.
    /// </summary>
    static TriggeredObject Triggered(TriggeredObject.triggerBehavior behavior, params GameObject[] others)
    {
        TriggeredObject t = Make<TriggeredObject>("Triggered");
        t.behavior = behavior;
        t.objectsToTrigger = others;
        return t;
    }

    [Fact]
    public void TriggeredObject_CountAndDelayedDirection()
    {
        Probe p = NewProbe();
        TriggeredObject every2nd = Triggered(TriggeredObject.triggerBehavior.TriggerOthers, p.gameObject);
        // Only every second Trigger is passed on, and each passed call waits 0.5 s.
        every2nd.modularity = 2;
        every2nd.delay = 0.5f;
        Triggerable e = Scenes.Activate(every2nd);
        e.Trigger(null);
        Frames(20);
        Assert.Equal(0, p.on);
        e.Trigger(null);
        Frames(10);
        // The second Trigger passes, but nothing arrives until its delay has run out 10 frames
        // later.
        Assert.Equal(0, p.on);
        Frames(10);
        Assert.Equal(1, p.on);
        e.Untrigger(null);   // a delayed untrigger hands on Untrigger
        Frames(20);
        Assert.Equal(new[] { 1, 1 }, new[] { p.on, p.off });
        e.Trigger(null);
        e.Trigger(null);
        Frames(20);
        // Two more Triggers give one more passed call, raising on to 2 while off stays 1.
        Assert.Equal(new[] { 2, 1 }, new[] { p.on, p.off });
    }

    [Fact]
    public void TriggeredObject_ChildAndTerrain()
    {
        TriggeredObject children = Triggered(TriggeredObject.triggerBehavior.ToggleChild);
        Scenes.Make("A", children.transform, false, true);
        // Child A starts active and B inactive; each Trigger moves the active child on to the
        // next.
        Scenes.Make("B", children.transform).SetActive(false);
        Node tile = Scenes.Tile(0, 0);
        TriggeredObject terrain = Triggered(TriggeredObject.triggerBehavior.ChangeNodeTerrain);
        terrain.nodesToChange = new[] { tile };
        terrain.terrains = new List<string> { "Snow", "Sand" };
        Triggerable c = Scenes.Activate(children), t = Scenes.Activate(terrain);
        c.Trigger(null);
        Assert.True(children.transform.GetChild(1).gameObject.activeSelf);
        c.Trigger(null);   // loops back to the first child
        Assert.True(children.transform.GetChild(0).gameObject.activeSelf);
        Assert.False(children.transform.GetChild(1).gameObject.activeSelf);
        t.Trigger(null);
        t.Trigger(null);
        Assert.Equal("Sand", tile.terrain);
        // Three Untriggers from Sand step back to Snow, then the node's own terrain, then wrap
        // round to Sand.
        t.Untrigger(null);
        t.Untrigger(null);
        t.Untrigger(null);   // wraps from the node's own terrain to the last
        Assert.Equal("Sand", tile.terrain);
    }

    [Fact]
    public void Scalers_CycleAndReach()
    {
        ScalingObject cycle = Make<ScalingObject>("Cycle");
        cycle.targetValues = new List<float> { 2, 3 };
        ScaleToTarget to = Make<ScaleToTarget>("To");
        to.targetValue = 4;
        GrowingLight grow = Make<GrowingLight>("Grow");
        grow.gameObject.AddComponent<Light>().range = 2;
        grow.gameObject.AddComponent<WssLight>().range = 2;
        grow.targetRadius = 6;
        Triggerable c = Scenes.Activate(cycle), t = Scenes.Activate(to), g = Scenes.Activate(grow);
        Frames(1);
        float[] seen = new float[4];
        for (int i = 0; i < 4; i++) { if (i < 3) c.Trigger(null); else c.Untrigger(null); Frames(10); seen[i] = cycle.transform.localScale.x; }
        // Three Triggers give scales 2, 3, then 1 (wrapping to the starting scale), and the
        // Untrigger steps back to 3.
        Assert.Equal(new float[] { 2, 3, 1, 3 }, seen);
        t.Trigger(null);
        Frames(10);
        Assert.Equal(4, to.transform.localScale.x);
        g.Trigger(null);
        Frames(31);
        // The light grows from range 2 to 6 in 31 frames; untriggering for 15 frames brings it
        // halfway back to 4.
        Assert.Equal(6, grow.GetComponent<WssLight>().range);
        g.Untrigger(null);
        Frames(15);
        Assert.Equal(4, grow.GetComponent<WssLight>().range, 4);
        g.Trigger(null);   // turns back from half way
        Frames(16);
        Assert.Equal(6, grow.GetComponent<WssLight>().range);
    }

    [Fact]
    public void Animated_ChandelierAndWaterfall()
    {
        Chandelier_6_5 chandelier = Make<Chandelier_6_5>("Chandelier");
        Animator anim = chandelier.gameObject.AddComponent<Animator>();
        Waterfall_4_4 waterfall = Make<Waterfall_4_4>("Waterfall");
        SkinnedMeshRenderer mesh = Scenes.Make("Mesh", waterfall.transform).AddComponent<SkinnedMeshRenderer>();
        Triggerable c = Scenes.Activate(chandelier), w = Scenes.Activate(waterfall);
        foreach (string name in new[] { "triggerMoveLeft", "triggerDoneMoving", "triggerMoveRight" })
        {
            // Each Trigger sets the next bool in turn: triggerMoveLeft, triggerDoneMoving, then
            // triggerMoveRight, none present before its turn.
            Assert.False(anim.parameters.ContainsKey(name));
            c.Trigger(null);
            Assert.True((bool)anim.parameters[name]);
        }
        w.Trigger(null);
        Frames(52);   // half way, after the delay
        // Weights are rounded because midway through the blend they are floats near, not exactly
        // at, 0 and 100.
        Assert.Equal(new[] { 0f, 100f }, new[] { mesh.GetBlendShapeWeight(0), mesh.GetBlendShapeWeight(1) }.Select(v => Mathf.Round(v)));
        Frames(20);
        Assert.Equal(new[] { 0f, 0f }, new[] { mesh.GetBlendShapeWeight(0), mesh.GetBlendShapeWeight(1) });
        w.Untrigger(null);   // back at once, over a third of the time
        Frames(11);
        Assert.Equal(new[] { 100f, 0f }, new[] { mesh.GetBlendShapeWeight(0), mesh.GetBlendShapeWeight(1) });
    }

    [Fact]
    public void Follow_CarriedNodesRelink()
    {
        Node east = Scenes.Tile(1, 0);
        Transform leader = new GameObject("Leader").transform;
        leader.position = new Vector3(5, 0, 5);
        Follow same = Make<Follow>("Same");
        Scenes.Tile(0, 0).transform.SetParent(same.transform);
        same.objectToFollow = leader.gameObject;
        Scenes.Activate(same);
        Frames(2);
        // The tile under "Same" follows the leader at (5, 0, 5) away from every other tile, so it
        // has no neighbours.
        Assert.Empty(same.GetComponentInChildren<Node>().GetNeighbors());
        leader.position = Vector3.zero;
        Frames(1);
        // Bringing the leader back to the origin puts the tile at (0, 0) again, where it relinks
        // to east at (1, 0).
        Assert.Equal(new[] { east }, same.GetComponentInChildren<Node>().GetNeighbors());
    }

    [Fact]
    public void CameraMotion_PlayerCrossings()
    {
        StartLevel();
        CameraMotion motion = Make<CameraMotion>("CameraRig");
        Camera cam = Scenes.Make("Cam", motion.transform, false, true).AddComponent<Camera>();
        cam.orthographicSize = 5;
        motion.direction = AxisUtil.Axis.Z;
        motion.playerPositions = new[] { -0.5f };
        // One player threshold at z = -0.5 splits two camera positions and sizes: at the start (z
        // = -1) the rig is at 0 with size 5.
        motion.camPositions = new[] { 0f, 4 };
        motion.camSizes = new[] { 5f, 7 };
        motion.basedOnPlayerMovement = true;
        Scenes.Activate(motion);
        WalkTo(0, 0);
        // Crossing to z = 0 moves the rig to z = 4 and the size to 7; walking back restores both.
        Assert.True(motion.transform.position == new Vector3(0, 0, 4));
        Assert.Equal(7, cam.orthographicSize, 4);
        WalkTo(0, -1);
        Assert.True(motion.transform.position == Vector3.zero);
        Assert.Equal(5, cam.orthographicSize, 4);
    }
}
