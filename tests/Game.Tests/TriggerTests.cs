using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Job D1: triggers.
[Collection("Game")]
public class TriggerTests : GameTest
{
    // Level 2 started from its title card, the player on the tile at (0,-1).
    static void StartLevel() { BootToLevel(); Scenes.ui.HideTitleCard(); Frames(1); }

    static T Make<T>(string name, Transform parent = null) where T : Component, new() { return Scenes.Make(name, parent).AddComponent<T>(); }

    static Probe NewProbe() { return Scenes.Make("Probe", null, false, true).AddComponent<Probe>(); }

    static Trigger NewTrigger(params GameObject[] targets)
    {
        Trigger t = Make<Trigger>("Trigger");
        t.triggeredObjects = new List<GameObject>(targets);
        return t;
    }

    static int Playing(string clip) { return EngineDriver.FindAll<AudioSource>().Count(s => s.isPlaying && s.clip && s.clip.name == clip); }

    static void WalkTo(float x, float z) { Click(TilePixel(x, z)); Frames(20); }

    [Fact]
    public void D1_Triggers()
    {
        StartLevel();
        TriggeredObject door = Make<TriggeredObject>("Door");
        door.objectsToTrigger = new GameObject[0];
        Scenes.Activate(door);
        TriggeredObject button = Make<TriggeredObject>("Button");
        button.behavior = TriggeredObject.triggerBehavior.Animation;
        button.animationName = "Press";
        button.objectsToTrigger = new GameObject[0];
        button.gameObject.AddComponent<Animator>();
        button.gameObject.AddComponent<MeshFilter>().mesh = new Mesh();
        button.gameObject.AddComponent<RenderedObject>().renderProfile = new RenderedObject.RenderProfile(new Color(1, 0, 0), Color.white, Color.white, Color.white);
        Scenes.Activate(button);
        Trigger trigger = NewTrigger(door.gameObject, Make<ResetDefaultLevel>("Reset").gameObject);
        trigger.buttonAnimation = button.gameObject;
        Scenes.Activate(trigger);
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
        delayed.delay = 0.5f;
        delayed.triggersMultiple = repeat.triggersMultiple = true;
        repeat.repeatTimer = 1;
        Triggerable d = Scenes.Activate(delayed), r = Scenes.Activate(repeat);
        Frames(1);
        d.Trigger(p.gameObject);
        Frames(10);
        d.Trigger(p.gameObject);   // dropped while the delay runs
        Assert.Equal(0, p.on);
        Frames(6);
        Assert.Equal(1, p.on);
        d.Trigger(p.gameObject);
        delayed.enabled = false;   // clears the pending delay
        delayed.enabled = true;
        Frames(20);
        Assert.Equal(1, p.on);

        r.Trigger(q.gameObject);
        Assert.Equal(1, q.on);
        Frames(45);
        Assert.Equal(2, q.on);
        r.Trigger(q.gameObject);   // dropped while the repeat runs
        Frames(30);
        Assert.Equal(3, q.on);
        repeat.gameObject.SetActive(false);
        repeat.gameObject.SetActive(true);
        Frames(40);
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
        sound.sounds = new[] { "ButtonPress", "ButtonRelease" }.Select(n => new SoundManager.Sound { name = n, clip = Scenes.Clip(n) }).ToArray();
        Scenes.Activate(sound);
        Probe[] p = { NewProbe(), NewProbe(), NewProbe(), NewProbe(), NewProbe() };
        Trigger once = NewTrigger(p[0].gameObject), many = NewTrigger(p[1].gameObject), noUntrigger = NewTrigger(p[2].gameObject);
        once.untrigger = many.untrigger = many.triggersMultiple = noUntrigger.triggersMultiple = true;
        once.buttonAnimation = p[3].gameObject;
        many.buttonAnimation = p[4].gameObject;
        Triggerable[] t = { Scenes.Activate(once), Scenes.Activate(many), Scenes.Activate(noUntrigger) };
        Frames(1);
        for (int i = 0; i < 2; i++)
            foreach (Triggerable x in t) { x.Trigger(sound.gameObject); x.Untrigger(sound.gameObject); }
        Assert.Equal(new[] { 1, 1, 2, 2, 2, 0, 1, 0, 2, 2 }, p.SelectMany(x => new[] { x.on, x.off }));
        Assert.Equal(5, Playing("ButtonPress"));
        Assert.Equal(4, Playing("ButtonRelease"));
    }

    [Fact]
    public void Trigger_PlayerPauseAndLevelEnd()
    {
        StartLevel();
        Trigger pause = NewTrigger();
        pause.playerPauseTime = 1;
        Scenes.Tile(1, -1, Scenes.Activate(pause));
        Scenes.Tile(2, -1);
        Frames(1);
        WalkTo(2, -1);   // stopped on the pause tile, the rest of the way dropped
        Assert.Equal(new Vector3(1, 0, -1), Player.GetCurrentNode().transform.position);
        Assert.True(GameController.GetPlayerDisabled());
        Frames(40);
        Assert.False(GameController.GetPlayerDisabled());
        Assert.Equal(new Vector3(1, 0, -1), Player.GetCurrentNode().transform.position);

        ((Triggerable)Scenes.exit).Trigger(pause.gameObject);   // only the player ends the level
        Assert.False(GameController.GetInputDisabled());
        ((Triggerable)Scenes.exit).Trigger(Scenes.player.gameObject);
        Assert.True(GameController.GetInputDisabled());
        Assert.Equal(1, Playing("LevelComplete"));
    }

    [Fact]
    public void TriggerOnAwake_EnableDisableInvert()
    {
        Probe p = NewProbe(), q = NewProbe();
        TriggerOnAwake plain = Make<TriggerOnAwake>("Plain"), inverted = Make<TriggerOnAwake>("Inverted");
        plain.triggeredObjects = new[] { p.gameObject, new GameObject("NotTriggerable") };
        inverted.triggeredObjects = new[] { q.gameObject };
        inverted.invert = true;
        Scenes.Activate(plain);
        Scenes.Activate(inverted);
        plain.gameObject.SetActive(false);
        inverted.gameObject.SetActive(false);
        Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { p.on, p.off, q.on, q.off });
    }

    [Fact]
    public void TriggerOnOccupy_ArriveAndLeave()
    {
        StartLevel();
        Probe p = NewProbe();
        TriggerOnOccupy occupy = Make<TriggerOnOccupy>("Occupy");
        occupy.triggeredObjects = new[] { p.gameObject };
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
        Assert.Equal(1, p.on);
        bridge.gameObject.SetActive(false);
        Frames(2);
        Assert.Equal(new[] { 1, 1 }, new[] { p.on, p.off });
    }

    [Fact]
    public void TriggerOnPosition_ExactApproximateWorld()
    {
        Probe p = NewProbe(), q = NewProbe();
        Transform parent = new GameObject("Parent").transform;
        parent.position = new Vector3(5, 0, 0);
        TriggerOnPosition exact = Make<TriggerOnPosition>("Exact", parent), near = Make<TriggerOnPosition>("Near");
        exact.relativePositions = new List<Vector3> { new Vector3(2, 0, 0) };
        exact.objectsToTrigger = new[] { p.gameObject };
        near.transform.position = new Vector3(3, 0, 0);
        near.relativePositions = new List<Vector3> { new Vector3(1, 0, 0) };
        near.objectsToTrigger = new[] { q.gameObject };
        near.approximate = true;
        near.useLocal = false;
        Scenes.Activate(exact);
        Scenes.Activate(near);
        Frames(1);
        foreach (float x in new[] { 1, 2, 0 }) { exact.transform.localPosition = new Vector3(x, 0, 0); Frames(1); }
        Assert.Equal(new[] { 2, 2 }, new[] { p.on, p.off });
        foreach (float x in new[] { 3.05f, 4.05f, 4.1f, 3 }) { near.transform.position = new Vector3(x, 0, 0); Frames(1); }
        Assert.Equal(new[] { 2, 2 }, new[] { q.on, q.off });
    }

    [Fact]
    public void ChangeParent_ChildOrTriggerer()
    {
        StartLevel();
        Transform platform = new GameObject("Platform").transform, box = new GameObject("Box").transform;
        ChangeParent fixedChild = Make<ChangeParent>("Fixed"), triggerer = Make<ChangeParent>("Triggerer");
        fixedChild.child = box;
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
}
