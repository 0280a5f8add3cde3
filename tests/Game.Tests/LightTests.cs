/*
 * Checks how points are judged lit or shaded, how lamp data reaches shadow materials, and how
 * objects react when a point enters or leaves shadow. The helpers build lamps, walls, light
 * cameras and variant groups through Scenes. Each fact then advances the engine with Frames and
 * reads back shadow flags, material slots or which children are active. Each lamp property is a
 * Vector4 holding one value per slot, read by Slot. Shown turns active children into a string of
 * 1s and 0s, so "010" means the second of three variants is displayed.
 */
using UnityEngine;
using Xunit;

// Light and shadow. A lamp at the origin, blockers (renderer bounds = transform) between it and
// the points tested.
[Collection("Game")]
public class LightTests : GameTest
{
    /// <summary>
    /// Gives the Unity Light and the WssLight the same range, so both start in step; the E2 facts
    /// then check that later WssLight changes reach the Light.
    /// </summary>
    static WssLight Lamp(Vector3 at, float range)
    {
        GameObject go = Scenes.Make("Lamp");
        go.transform.position = at;
        go.AddComponent<Light>().range = range;
        WssLight lamp = go.AddComponent<WssLight>();
        lamp.range = range;
        return Scenes.Activate(lamp);
    }

    /// <summary>
    /// Scale is the box size, centred at (x, 0, z): Wall(0, 2, 2) spans x −1 to 1, y −1 to 1 and z
    /// 1.75 to 2.25.
    /// </summary>
    static Renderer Wall(float x, float z, float width, float height = 2, float depth = 0.5f)
    {
        GameObject go = Scenes.Make("Wall", null, false, true);
        go.transform.position = new Vector3(x, 0, z);
        go.transform.localScale = new Vector3(width, height, depth);
        return go.AddComponent<Renderer>();
    }

    /// <summary>
    /// Every fact but one uses true and 0.7, 0.7 here; the fact at E1_BlockerGeometry shows that
    /// passing false instead turns a low wall from not shading to shading.
    /// </summary>
    static bool Shadow(Vector3 at, WssLight[] lamps, params Renderer[] walls)
    {
        return PortalMonolith.IsInShadow(at, lamps, walls, true, 0.7f, 0.7f);
    }

    [Fact]
    public void E1_ShadowTest()
    {
        WssLight[] lamps = { Lamp(Vector3.zero, 10) };
        Renderer wall = Wall(0, 2, 2);
        // The wall at z 1.75 to 2.25 lies on the line from the lamp to (0, 0, 4), but not on the
        // line along x to (4, 0, 0).
        Assert.True(Shadow(new Vector3(0, 0, 4), lamps, wall));
        Assert.False(Shadow(new Vector3(4, 0, 0), lamps, wall));
    }

    [Fact]
    public void E1_EveryLightInRangeMustBeBlocked()
    {
        // Lamp 0 reaches 5 from the origin; lamp 1 reaches 3 from (8, 0, 4), so it only matters
        // near the far side.
        WssLight[] lamps = { Lamp(Vector3.zero, 5), Lamp(new Vector3(8, 0, 4), 3) };
        Renderer wall = Wall(0, 2, 2);
        // With no walls, (0, 0, 5.5) still counts as lit although it is 0.5 past lamp 0's range,
        // while (0, 0, 6) counts as shaded because no lamp reaches it.
        Assert.False(Shadow(new Vector3(0, 0, 5.5f), lamps));
        Assert.True(Shadow(new Vector3(0, 0, 6), lamps));
        // (0, 0, 4) is 8 from lamp 1, out of its range, so only lamp 0 counts and the wall blocks
        // it.
        Assert.True(Shadow(new Vector3(0, 0, 4), lamps, wall));
        // (5, 0, 4) is about 6.4 from lamp 0, out of range, but exactly 3 from lamp 1 with nothing
        // between, so lamp 1 lights it.
        Assert.False(Shadow(new Vector3(5, 0, 4), lamps, wall));
        // A disabled lamp is ignored, which leaves no lamp lighting the point.
        lamps[1].enabled = false;
        Assert.True(Shadow(new Vector3(5, 0, 4), lamps, wall));
    }

    [Fact]
    public void E1_BlockerBehindTheObjectFromTheNextLightDoesNotShade()
    {
        // The wall hides the point from the first lamp but lies past it from the second.
        WssLight[] lamps = { Lamp(Vector3.zero, 10), Lamp(new Vector3(0, 0, 3.2f), 10) };
        // The second lamp at z 3.2 sits between the wall at z 2 and the point at z 4, so it still
        // lights the point.
        Assert.False(Shadow(new Vector3(0, 0, 4), lamps, Wall(0, 2, 2)));
    }

    [Fact]
    public void E1_BlockerGeometry()
    {
        WssLight[] lamps = { Lamp(Vector3.zero, 10) };
        // The wall at z 4 lies beyond the point at z 2, so it is not between lamp and point.
        Assert.False(Shadow(new Vector3(0, 0, 2), lamps, Wall(0, 4, 2)));
        // A wall only 0.2 high, spanning y −0.1 to 0.1, does not shade the point with the helper's
        // true flag.
        Assert.False(Shadow(new Vector3(0, 0, 4), lamps, Wall(0, 2, 2, 0.2f)));
        Assert.True(PortalMonolith.IsInShadow(new Vector3(0, 0, 4), lamps, new[] { Wall(0, 2, 2, 0.2f) }, false, 0.7f, 0.7f));
        // This wall spans x −1 to 0 and only reaches the line from lamp to point at its edge,
        // which is not enough.
        Assert.False(Shadow(new Vector3(0, 0, 4), lamps, Wall(-0.5f, 2, 1)));
        // The walls span x −1.1 to 0.1 and −0.1 to 1.1, overlapping around x 0.
        Assert.True(Shadow(new Vector3(0, 0, 4), lamps, Wall(-0.5f, 2, 1.2f), Wall(0.5f, 2, 1.2f)));
        // Shading works the same on the negative z side of the lamp.
        Assert.True(Shadow(new Vector3(0, 0, -4), lamps, Wall(0, -2, 2)));
        // A wall behind the lamp, listed after two that together hide the point, leaves them hiding it.
        Assert.True(Shadow(new Vector3(0, 0, 4), lamps, Wall(-0.5f, 2, 1.2f), Wall(0.5f, 2, 1.2f), Wall(-0.6f, -3, 0.4f)));
    }

    /// <summary>
    /// Adds a camera as a child of the lamp, tied to one slot, one material and one caster
    /// transform.
    /// </summary>
    static LightCam Cam(WssLight lamp, sbyte index, Material mat, Transform caster)
    {
        GameObject go = Scenes.Make("LightCam", lamp.transform);
        go.AddComponent<Camera>();
        LightCam cam = go.AddComponent<LightCam>();
        cam.light = lamp;
        cam.index = index;
        cam.materials = new[] { mat };
        cam.shadowCasterTransforms = new[] { caster };
        return Scenes.Activate(cam);
    }

    /// <summary>
    /// Reads one slot's component of a Vector4 property; slot 2 of _LightPosX is the z component of
    /// that Vector4.
    /// </summary>
    static float Slot(Material mat, string name, int index) { return ((Vector4)mat.properties[name])[index]; }

    [Fact]
    public void E2_Lights()
    {
        WssLight lamp = Lamp(new Vector3(1, 2, 3), 4);
        Light light = lamp.GetComponent<Light>();
        light.intensity = 2;
        light.color = new Color(1, 0.5f, 0);
        Material mat = new Material(Shader.Find("Shadow"));
        // Slot 2 is picked so the checks below show that values land in the third component and
        // nowhere else.
        Cam(lamp, 2, mat, Wall(0, 2, 2).transform);
        Frames(2);
        // The WssLight takes its intensity from the Light component.
        Assert.Equal(2, lamp.intensity);
        Assert.Equal(new Vector3(1, 2, 3), new Vector3(Slot(mat, "_LightPosX", 2), Slot(mat, "_LightPosY", 2), Slot(mat, "_LightPosZ", 2)));
        // The stored colour is colour times intensity: (1, 0.5, 0) × 2 = (2, 1, 0).
        Assert.Equal(new Vector3(2, 1, 0), new Vector3(Slot(mat, "_LightColorR", 2), Slot(mat, "_LightColorG", 2), Slot(mat, "_LightColorB", 2)));
        Assert.Equal(4, Slot(mat, "_LightRadii", 2));
        Assert.True(mat.properties.ContainsKey("_ShadowCube2"));
        // Changes made on the WssLight go the other way, onto the Light.
        lamp.range = 6;
        lamp.color = Color.white;
        Frames(1);
        Assert.Equal(6, light.range);
        Assert.Equal(Color.white, light.color);
        Assert.Equal(6, Slot(mat, "_LightRadii", 2));
        // White at intensity 2 gives 2 in the blue component.
        Assert.Equal(2, Slot(mat, "_LightColorB", 2));
    }

    [Fact]
    public void E2_LightCamRendersOnlyWhenLightOrCasterMoves()
    {
        WssLight lamp = Lamp(Vector3.zero, 4);
        Transform caster = Wall(0, 2, 2).transform;
        Material mat = new Material(Shader.Find("Shadow"));
        Cam(lamp, 0, mat, caster);
        Frames(2);
        // Removing the cube marks it, so a later render shows up by the key coming back.
        mat.properties.Remove("_ShadowCube0");
        lamp.range = 5;
        lamp.intensity = 3;
        // A range or intensity change updates the slot values but re-renders no cube: radius 5 and
        // red 1 × 3 arrive, the key stays absent.
        Frames(1);
        Assert.Equal(5, Slot(mat, "_LightRadii", 0));
        Assert.Equal(3, Slot(mat, "_LightColorR", 0));
        Assert.False(mat.properties.ContainsKey("_ShadowCube0"));
        caster.position = new Vector3(1, 0, 2);
        Frames(1);
        // A caster move renders the cube again; Remove both checks the key and clears the mark for
        // the next step.
        Assert.True(mat.properties.Remove("_ShadowCube0"));
        caster.rotation = Quaternion.Euler(0, 30, 0);
        Frames(1);
        Assert.True(mat.properties.Remove("_ShadowCube0"));
        // Moving the lamp also re-renders and updates the stored position.
        lamp.transform.position = new Vector3(0, 1, 0);
        Frames(1);
        Assert.True(mat.properties.ContainsKey("_ShadowCube0"));
        Assert.Equal(1, Slot(mat, "_LightPosY", 0));
    }

    [Fact]
    public void E2_LightCamMovesToAnotherSlot()
    {
        WssLight lamp = Lamp(new Vector3(5, 6, 7), 3);
        lamp.GetComponent<Light>().intensity = 2;
        Material mat = new Material(Shader.Find("Shadow"));
        LightCam cam = Cam(lamp, 1, mat, lamp.transform);
        Frames(2);
        // Moves the camera from slot 1 to slot 0.
        cam.UpdateIndex(-1);
        Frames(1);
        // The old slot's radius is cleared to 0, and slot 0 gets the lamp's radius 3, z position 7
        // and green 1 × intensity 2.
        Assert.Equal(0, Slot(mat, "_LightRadii", 1));
        Assert.Equal(3, Slot(mat, "_LightRadii", 0));
        Assert.Equal(7, Slot(mat, "_LightPosZ", 0));
        Assert.Equal(2, Slot(mat, "_LightColorG", 0));
        Assert.True(mat.properties.ContainsKey("_ShadowCube0"));
    }

    [Fact]
    public void E2_FlickerOptimizedLevelAndLightSlots()
    {
        // A fixed seed makes the flicker values repeat from run to run.
        Random.InitState(3);
        WssLight lamp = Lamp(Vector3.zero, 4);
        lamp.isFlickering = true;
        lamp.rangeChange = 0.5f;
        Material mat = new Material(Shader.Find("Shadow"));
        LightCam[] cams = { Cam(lamp, 0, mat, lamp.transform), Cam(Lamp(new Vector3(1, 1, 1), 3), 1, mat, lamp.transform) };
        LightIndexManager slots = Scenes.Make("Slots").AddComponent<LightIndexManager>();
        slots.mainLights = new[] { cams[0] };
        slots.otherLights = new[] { cams[1] };
        Scenes.Activate(slots);
        float lowest = 4;
        for (int i = 0; i < 20; i++)
        {
            Frames(1);
            // With rangeChange 0.5 the flickering range stays between 4 − 0.5 and 4, and the Light
            // follows it each frame.
            Assert.InRange(lamp.range, 3.5f, 4);
            Assert.Equal(lamp.range, lamp.GetComponent<Light>().range);
            lowest = Mathf.Min(lowest, lamp.range);
        }
        Assert.True(lowest < 4);
        // After SetRange(2) the band is at most 0.25, the same eighth of the range as 0.5 is of 4.
        lamp.SetRange(2);
        Frames(10);
        Assert.InRange(lamp.range, 1.75f, 2);
        // The manager's private slot table has four entries; slots 0 and 1 are taken by the two
        // cameras.
        bool[] free = (bool[])typeof(LightIndexManager).GetField("indexAvailable", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(slots);
        Assert.Equal(new[] { false, false, true, true }, free);
        // The array read above shows the change too, so the manager updates the same array.
        cams[1].enabled = false;
        Frames(1);
        // Disabling a camera clears its slot's radius and frees slot 1.
        Assert.Equal(0, Slot(mat, "_LightRadii", 1));
        Assert.Equal(new[] { false, true, true, true }, free);
        WssLight dark = Lamp(Vector3.zero, 4);
        // With levelIsOptimized set, changing the range leaves the Light at its first range of 4.
        dark.levelIsOptimized = true;
        dark.range = 1;
        Frames(1);
        Assert.Equal(4, dark.GetComponent<Light>().range);
    }

    /// <summary>
    /// A trigger target with nothing to trigger; its own active flag shows whether it was
    /// triggered.
    /// </summary>
    static TriggeredObject Toggled()
    {
        TriggeredObject t = Scenes.Make("Toggled").AddComponent<TriggeredObject>();
        t.objectsToTrigger = new GameObject[0];
        return Scenes.Activate(t);
    }

    // An inactive object at (x, 0, z) with count variant children, the first one shown.
    static GameObject Variants(float x, float z, int count)
    {
        GameObject go = Scenes.Make("Monolith");
        go.transform.position = new Vector3(x, 0, z);
        for (int i = 0; i < count; i++) Scenes.Make("Variant", go.transform, false, i == 0);
        return go;
    }

    /// <summary>
    /// Returns "1" for each active child and "0" for each inactive one, in child order.
    /// </summary>
    static string Shown(Component c)
    {
        string shown = "";
        for (int i = 0; i < c.transform.childCount; i++) shown += c.transform.GetChild(i).gameObject.activeSelf ? "1" : "0";
        return shown;
    }

    [Fact]
    public void E3_ShadowReactions()
    {
        WssLight[] lamps = { Lamp(Vector3.zero, 10) };
        Renderer wall = Wall(5, 2, 2);
        TriggerOnShadow shadow = Scenes.Make("Shadow").AddComponent<TriggerOnShadow>();
        shadow.transform.position = new Vector3(0, 0, 4);
        shadow.wssLights = lamps;
        shadow.blockingRends = new[] { wall };
        shadow.toTrigger = new[] { Toggled().gameObject };
        shadow.triggerOnLight = new[] { Toggled().gameObject };
        Scenes.Activate(shadow);
        Frames(2);
        // The wall moves between lamp and point, putting the point in shadow.
        wall.transform.position = new Vector3(0, 0, 2);
        Frames(2);
        // Entering shadow deactivates the toTrigger target and leaves the triggerOnLight target
        // active.
        Assert.False(shadow.toTrigger[0].activeSelf);
        Assert.True(shadow.triggerOnLight[0].activeSelf);
        // Back in light, the triggerOnLight target is deactivated and the toTrigger target stays
        // inactive.
        wall.transform.position = new Vector3(5, 0, 2);
        Frames(1);
        Assert.False(shadow.toTrigger[0].activeSelf);
        Assert.False(shadow.triggerOnLight[0].activeSelf);
    }

    [Fact]
    public void E3_ShadowAtStart()
    {
        WssLight[] lamps = { Lamp(Vector3.zero, 10) };
        Renderer[] walls = { Wall(0, 2, 2) };
        TriggerOnShadow shadow = Scenes.Make("Shadow").AddComponent<TriggerOnShadow>();
        shadow.transform.position = new Vector3(0, 0, 4);
        shadow.wssLights = lamps;
        shadow.blockingRends = walls;
        shadow.toTrigger = new[] { Toggled().gameObject };
        shadow.triggerOnLight = new GameObject[0];
        Scenes.Activate(shadow);
        ToggleChildEnabledOnShadow[] toggles = new ToggleChildEnabledOnShadow[2];
        for (int i = 0; i < 2; i++)
        {
            toggles[i] = Variants(0, 4, 1).AddComponent<ToggleChildEnabledOnShadow>();
            toggles[i].wssLights = lamps;
            toggles[i].blockingRends = walls;
            toggles[i].enabledInShadow = i == 0;
            Scenes.Activate(toggles[i]);
        }
        Frames(2);
        // Starting in shadow leaves the toTrigger target active, unlike the later move into shadow
        // in E3_ShadowReactions.
        Assert.True(shadow.toTrigger[0].activeSelf);
        // Each variant group starts with its one child shown; the toggle for enabledInShadow false
        // hides it already at start.
        Assert.Equal("1", Shown(toggles[0]));
        Assert.Equal("0", Shown(toggles[1]));
        walls[0].transform.position = new Vector3(5, 0, 2);
        Frames(1);
        // Once lit, both toggles flip.
        Assert.Equal("0", Shown(toggles[0]));
        Assert.Equal("1", Shown(toggles[1]));
    }

    [Fact]
    public void E3_MonolithsStepOnShadowChanges()
    {
        WssLight[] lamps = { Lamp(Vector3.zero, 10) };
        Renderer[] walls = { Wall(5, 2, 2) };
        Monolith[] stones = new Monolith[2];
        for (int i = 0; i < 2; i++)
        {
            stones[i] = Variants(0, 4, 3).AddComponent<Monolith>();
            stones[i].wssLights = lamps;
            stones[i].blockingRends = walls;
            stones[i].behaviour = i == 0 ? PortalMonolith.loopingBehavior.Loops : PortalMonolith.loopingBehavior.Boomerangs;
            Scenes.Activate(stones[i]);
        }
        GhostMonolith ghost = Variants(0, 4, 3).AddComponent<GhostMonolith>();
        ghost.wssLights = lamps;
        ghost.blockingRends = walls;
        ghost.radius = 0.7f;
        Scenes.Activate(ghost);
        // One lit frame first, so each loop pass below is shadow for two frames then light for
        // one.
        Frames(1);
        for (int i = 0; i < 3; i++)
        {
            walls[0].transform.position = new Vector3(0, 0, 2);
            Frames(2);
            walls[0].transform.position = new Vector3(5, 0, 2);
            Frames(1);
            // After the first pass the looping monolith shows its second variant and the ghost its
            // third.
            if (i == 0) Assert.Equal("010001", Shown(stones[0]) + Shown(ghost));
        }
        // Three steps over three variants: looping goes 0, 1, 2 and wraps to 0; boomerang goes 0,
        // 1, 2 then back to 1.
        Assert.Equal("100", Shown(stones[0]));
        Assert.Equal("010", Shown(stones[1]));
        Assert.Equal("100", Shown(ghost));
    }

    [Fact]
    public void E3_GhostMonolithHandsItsPathToTheNewVariant()
    {
        WssLight[] lamps = { Lamp(Vector3.zero, 10) };
        Renderer[] walls = { Wall(5, 2, 2) };
        Node p = Scenes.Tile(0, 3), q = Scenes.Tile(0, 5);
        GhostMonolith ghost = Scenes.Make("Monolith").AddComponent<GhostMonolith>();
        ghost.transform.position = new Vector3(0, 0, 4);
        Node[] variants = { Scenes.Tile(0, 4), Scenes.Tile(0, 4) };
        variants[1].gameObject.SetActive(false);
        foreach (Node v in variants) v.transform.SetParent(ghost.transform);
        ghost.wssLights = lamps;
        ghost.blockingRends = walls;
        ghost.radius = 0.7f;
        Scenes.Activate(ghost);
        Frames(1);
        // The path p → variants[0] → q is built after the first frame.
        p.SetNextNode(variants[0]);
        variants[0].SetNextNode(q);
        walls[0].transform.position = new Vector3(0, 0, 2);
        Frames(2);
        // Switching variants in shadow moves both links onto the newly shown node.
        Assert.Same(variants[1], p.GetNextNode());
        Assert.Same(q, variants[1].GetNextNode());
    }

    [Fact]
    public void E3_PortalMonolithSwitchesWhenPlayerPassesBehindBlocker()
    {
        BootToLevel();
        Transform player = Player.GetPlayer().transform;
        // The wall at (4, 0, 2) sits between the portals at (4, 0, 0) and the player's path at z
        // 4; the shade starts off to the side at x 8.
        Renderer wall = Wall(4, 2, 1), shade = Wall(8, -1.5f, 2);
        WssLight[] lamps = { Lamp(new Vector3(4, 0, -3), 10) };
        PortalMonolith[] portals = new PortalMonolith[2];
        for (int i = 0; i < 2; i++)
        {
            portals[i] = Variants(4, 0, 3).AddComponent<PortalMonolith>();
            // Portal 0 reacts only to the walk; portal 1 also sets useShadow and counts the shade
            // as a blocker.
            portals[i].blockingRends = i == 0 ? new[] { wall } : new[] { wall, shade };
            portals[i].wssLights = lamps;
            portals[i].useShadow = i == 1;
            Scenes.Activate(portals[i]);
        }
        System.Action<float, float> walk = (x, z) => { player.position = new Vector3(x, 0, z); Frames(1); };
        walk(3, 4);
        walk(5, 4);
        // Crossing behind the wall left to right moves portal 0 to its second variant; portal 1,
        // still lit, does not change.
        Assert.Equal("010100", Shown(portals[0]) + Shown(portals[1]));
        // Now the shade sits between lamp and portals, putting them in shadow.
        shade.transform.position = new Vector3(4, 0, -1.5f);
        walk(3, 4);
        // Crossing right to left moves portal 0 back to its first variant and portal 1 from its
        // first variant to its third.
        Assert.Equal("100001", Shown(portals[0]) + Shown(portals[1]));
        // At z 1 the player passes between portals and wall, not behind it, so nothing changes.
        walk(3, 1);
        walk(5, 1);
        Assert.Equal("100001", Shown(portals[0]) + Shown(portals[1]));
    }

    [Fact]
    public void E3_TransportMonolithMovesIntoOpenNode()
    {
        BootToLevel();
        WssLight[] lamps = { Lamp(Vector3.zero, 10) };
        Renderer[] walls = { Wall(5, 2, 2) };
        Node home = Scenes.Tile(0, 4), away = Scenes.Tile(1, 4);
        Transform world = Scenes.Make("World B", null, false, true).transform;
        away.transform.SetParent(world);
        GameObject block = Variants(0, 4, 1);
        RealNormalDraggable drag = block.AddComponent<RealNormalDraggable>();
        drag.triggerOnDrag = drag.followingObjects = new GameObject[0];
        drag.allowedNodes = new System.Collections.Generic.List<Node>();
        drag.disappearOnNodeRemove = false;
        // The second stone has no variant children.
        TransportMonolith[] stones = { block.AddComponent<TransportMonolith>(), Variants(0, 4, 0).AddComponent<TransportMonolith>() };
        foreach (TransportMonolith stone in stones)
        {
            stone.wssLights = lamps;
            stone.blockingRends = walls;
            stone.targets = new[] { world };
            Scenes.Activate(stone);
        }
        Frames(2);
        // After start the block occupies the home node.
        Assert.Same(block, home.GetOccupiedBy());
        walls[0].transform.position = new Vector3(0, 0, 2);
        Frames(1);
        // In shadow, but with no node of the target world under the block yet, the block stays
        // unparented where it is.
        Assert.Null(block.transform.parent);
        // Moving the away node onto the block's position gives the transport a node to move into.
        away.transform.position = new Vector3(0, 0, 4);
        Frames(1);
        Assert.Same(world, block.transform.parent);
        Assert.Same(world, stones[1].transform.parent);
        // After the move both stones are under the target world and the home node is free.
        Assert.Null(home.GetOccupiedBy());
    }
}
