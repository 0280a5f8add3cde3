/*
 * Exercises the draggable puzzle pieces in the started host level: grid blocks, axis sliders,
 * linked groups and turnables, each in a Real* form and an older form. Draggable<T> builds a
 * rigidbody root with one collider child per part, and the script is added last. Setup then fills
 * the fields a Real draggable reads before Scenes.Activate switches it on. Pixel maps world points
 * to screen pixels through Camera.main, so Drag and Flick can steer the cursor frame by frame.
 * Recorder components count the interface calls the pieces make, and Errors captures Console.Error
 * so tests can require that no exception was logged.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Shares the "Game" xUnit collection with GridTests, so neither class runs in parallel with the
/// other against the static game state.
/// </summary>
[Collection("Game")]
public class DragTests : GameTest
{
    /// <summary>
    /// Sums every amount passed to Scale, so `total` is the net scaling a piece asked for; after a
    /// snap back it returns to about 0.
    /// </summary>
    class ScaleRecorder : MonoBehaviour, Scalable
    {
        public float total;
        public void Scale(float amount, GameObject triggeredBy) { total += amount; }
    }

    // The started level (its camera looks straight down) with tiles along x at the given z values.
    static List<Node> Level(float x, params float[] zs)
    {
        BootToLevel();
        Scenes.ui.HideTitleCard();
        List<Node> tiles = new List<Node>();
        foreach (float z in zs) tiles.Add(Scenes.Tile(x, z));
        return tiles;
    }

    // A draggable as a scene holds it: the script on a rigidbody at `at`, one child part with a
    // collider per local position given.
    static T Draggable<T>(Vector3 at, params Vector3[] parts) where T : Component, new()
    {
        // The root keeps `at` while the children carry the offsets, so child i is the part built
        // from parts[i]; with no offsets given, a single part sits at the root.
        GameObject root = Scenes.Make(typeof(T).Name);
        root.transform.position = at;
        root.AddComponent<Rigidbody>();
        foreach (Vector3 p in parts.Length > 0 ? parts : new[] { Vector3.zero })
        {
            GameObject part = Scenes.Make("Part", root.transform, false, true);
            part.transform.localPosition = p;
            part.AddComponent<Collider>();
        }
        return root.AddComponent<T>();
    }

    static void Setup(RealDraggable d)
    {
        // The chained assignment gives both fields the same empty array; every field is set before
        // Scenes.Activate so the script sees its full setup when it is switched on.
        d.triggerOnDrag = d.followingObjects = new GameObject[0];
        d.grabSound = "ButtonPress";
        d.duringSound = "Step";
        d.releaseDragSound = "ButtonRelease";
        Scenes.Activate(d);
    }

    // Screen pixel of a world point under Camera.main (orthographic, 192 pixels a unit).
    static Vector3 Pixel(Vector3 p)
    {
        Transform t = Camera.main.transform;
        // Expresses the offset in camera space, then scales x and y by 192 pixels a unit around
        // (540, 960) and drops depth. For example, a camera-space offset of (1, 0.5) maps to pixel
        // (732, 1056).
        Vector3 d = Quaternion.Inverse(t.rotation) * (p - t.position);
        return new Vector3(540 + 192 * d.x, 960 + 192 * d.y, 0);
    }

    // Press on from, move to `to` over ten frames, hold there, release.
    static void Drag(Vector3 from, Vector3 to, int hold = 5)
    {
        Vector3 a = Pixel(from), b = Pixel(to);
        // Lerp clamps at 1 for i above 10, so the cursor stays pressed on b for `hold` frames.
        // With the default hold of 5, the button is down for 16 frames and then released for one
        // more.
        for (int i = 0; i <= 10 + hold; i++)
        {
            EngineDriver.SetMouse(Vector3.Lerp(a, b, i / 10f), true);
            Frames(1);
        }
        EngineDriver.SetMouse(b, false);
        Frames(1);
    }

    /// <summary>
    /// Reads the child's world position because the scripts move the parts while the root stays
    /// where it was placed.
    /// </summary>
    static Vector3 PartPos(Component c, int i = 0) { return c.transform.GetChild(i).position; }

    /// <summary>
    /// Keeps a net count: 0 after a drag means each Trigger was matched by an Untrigger.
    /// </summary>
    class TriggerRecorder : MonoBehaviour, Triggerable
    {
        public int on;
        public void Trigger(GameObject triggeredBy) { on++; }
        public void Untrigger(GameObject triggeredBy) { on--; }
    }

    // The older linked parts at (-2, 0, 2) along `axis`: one that follows one to one, then a
    // second one, by default a shadow-locked one (no lights reach it) at z + 1.5 that moves the
    // other way.
    static InvertedDraggable OldGroup(AxisUtil.Axis axis, float roundTo, Vector3? at = null, float scale = -1, bool lockWithShadow = true)
    {
        InvertedDraggable old = Draggable<InvertedDraggable>(new Vector3(-2, 0, 2), Vector3.zero, at ?? new Vector3(0, 0, 1.5f));
        old.axis = axis;
        old.roundTo = roundTo;
        old.triggerOnDrag = new GameObject[0];
        old.blockingRends = new Renderer[0];
        old.wssLights = new WssLight[0];
        // Both relations bound their part to a relative position between -2 and 2; tests read
        // child i alongside relation i.
        old.relations = new[] { new InvertedDraggable.Relation { minRelPos = -2, maxRelPos = 2, triggerOnDrag = new GameObject[0] },
            new InvertedDraggable.Relation { scale = scale, minRelPos = -2, maxRelPos = 2, lockWithShadow = lockWithShadow, triggerOnDrag = new GameObject[0] } };
        return Scenes.Activate(old);
    }

    // The errors the engine logs (exceptions the scripts throw) while the action runs.
    static string Errors(System.Action action)
    {
        // Console.Error is swapped for a StringWriter and restored in finally even if the action
        // throws, so later tests keep the real stream.
        System.IO.TextWriter before = System.Console.Error;
        System.IO.StringWriter log = new System.IO.StringWriter();
        System.Console.SetError(log);
        try { action(); } finally { System.Console.SetError(before); }
        return log.ToString();
    }

    [Fact]
    public void C1_BlockWhoseNodeIsRemovedStaysPut()
    {
        Node tile = Level(2, -2)[0];
        RealNormalDraggable block = Draggable<RealNormalDraggable>(new Vector3(2, 0, -2));
        block.allowedNodes = new List<Node>();
        block.disappearOnNodeRemove = false;
        Setup(block);
        Frames(1);
        Assert.DoesNotContain("Exception", Errors(() => {
            // The block's only tile is switched off, and it is then dragged toward z -1, where
            // there is no tile. It must neither throw nor leave (2, 0, -2), because
            // disappearOnNodeRemove is false.
            tile.gameObject.SetActive(false);
            Drag(new Vector3(2, 0, -2), new Vector3(2, 0, -1));
            Frames(30);
        }));
        Assert.True(PartPos(block) == new Vector3(2, 0, -2));
    }

    [Fact]
    public void C2_FlickTowardABlockerStopsAtIt()
    {
        Level(0);
        RealFloatingDraggable slider = Draggable<RealFloatingDraggable>(new Vector3(-2, 0, 2));
        slider.axis = AxisUtil.Axis.X;
        slider.maxRelPos = 3;
        slider.blockers = new[] { Scenes.Make("Blocker", null, false, true) };
        slider.blockers[0].transform.position = new Vector3(0, 0, 2);
        slider.scaleOnDrag = new GameObject[0];
        Setup(slider);
        Frames(1);
        // The cursor moves 0.4, 0.6 and 0.6 units in successive frames and is released at x -0.4,
        // an offset of 1.6. Coasting then carries the part to an offset of 2, which puts it at x
        // 0, where the blocker stands, well short of maxRelPos 3.
        foreach (float x in new[] { -2, -1.6f, -1, -0.4f })
        {
            EngineDriver.SetMouse(Pixel(new Vector3(x, 0, 2)), true);
            Frames(1);
        }
        EngineDriver.SetMouse(Pixel(new Vector3(-0.4f, 0, 2)), false);
        Frames(30);
        Assert.Equal(2, PartPos(slider).x - slider.transform.position.x, 3);
    }

    [Fact]
    public void C4_FlickInADisabledDirectionDoesNotCoast()
    {
        RealDraggableRotate turn = Turnable(45);
        turn.rotateCounterClockwise = false;
        // The cursor runs through increasing angles from 0 to 120 in 30-degree steps, but the part
        // ends at yaw 0, where it started.
        Flick(turn, 0, 30, 60, 90, 120);
        Assert.Equal(0, turn.transform.GetChild(0).eulerAngles.y, 3);
    }

    [Fact]
    public void C3_PressOnTheGroupsOwnColliderMovesNoPart()
    {
        RealInvertedDraggable group = Group();
        InvertedDraggable old = OldGroup(AxisUtil.Axis.Z, 1);
        // The colliders are added to the roots themselves, at the same place as part 0, so the
        // presses land where a root collider is. No part may move, and nothing may throw.
        group.gameObject.AddComponent<Collider>();
        old.gameObject.AddComponent<Collider>();
        Frames(1);
        Assert.DoesNotContain("Exception", Errors(() => {
            Drag(new Vector3(-2, 0, -3), new Vector3(-2, 0, -1.6f));
            Drag(new Vector3(-2, 0, 2), new Vector3(-2, 0, 3.7f));
        }));
        Assert.Equal(0, group.transform.GetChild(0).localPosition.z, 3);
        Assert.Equal(0, old.transform.GetChild(0).localPosition.z, 3);
    }

    [Fact]
    public void C3_UnroundedDragKeepsTheShadowLockedPartInPlace()
    {
        RealInvertedDraggable group = Group();
        group.roundTo = 0;
        InvertedDraggable old = OldGroup(AxisUtil.Axis.Z, 0);
        Frames(1);
        Drag(new Vector3(-2, 0, -3), new Vector3(-2, 0, -1.6f));
        Drag(new Vector3(-2, 0, 2), new Vector3(-2, 0, 3));
        // With roundTo 0 the first part keeps the raw drag: -1.6 - (-3) = 1.4. The third part,
        // which is shadow-locked, stays at 0.
        Assert.Equal(1.4f, group.transform.GetChild(0).localPosition.z, 3);
        Assert.Equal(0, group.transform.GetChild(2).localPosition.z, 3);
        // In the older group, the shadow-locked second part keeps its starting local z of 1.5
        // after a drag of 1 on the first part.
        Assert.Equal(1.5f, old.transform.GetChild(1).localPosition.z, 3);
    }

    [Fact]
    public void C3_PartsAlongXFollowTheCursor()
    {
        Level(0);
        RealInvertedDraggable group = Draggable<RealInvertedDraggable>(new Vector3(-2, 0, -3), Vector3.zero, new Vector3(0, 0, 1.5f));
        group.axis = AxisUtil.Axis.X;
        group.roundTo = 1;
        group.relations = new[] { Relation(1, -2, 2, false), Relation(-1, -2, 2, false) };
        Setup(group);
        InvertedDraggable old = OldGroup(AxisUtil.Axis.X, 1);
        Frames(1);
        Drag(new Vector3(-2, 0, -3), new Vector3(-0.6f, 0, -3));
        Drag(new Vector3(-2, 0, 2), new Vector3(-0.6f, 0, 2));
        // Both groups are dragged 1.4 along x with roundTo 1. The mirrored second part of the new
        // group lands at -1, and the first part of the older group lands at 1.
        Assert.Equal(-1, group.transform.GetChild(1).localPosition.x, 3);
        Assert.Equal(1, old.transform.GetChild(0).localPosition.x, 3);
    }

    [Fact]
    public void C3_OldGroupsDragEndUntriggers()
    {
        Level(0);
        TriggerRecorder recorder = Scenes.Make("Recorder", null, false, true).AddComponent<TriggerRecorder>();
        InvertedDraggable old = OldGroup(AxisUtil.Axis.X, 1);
        old.triggerOnDrag = new[] { recorder.gameObject };
        Frames(1);
        Drag(new Vector3(-2, 0, 2), new Vector3(-0.6f, 0, 2));
        // The recorder must be back to 0 after the drag, so the older group's drag end untriggers
        // what it triggered.
        Assert.Equal(0, recorder.on);
    }

    [Fact]
    public void C1_BlockOverGridNodes()
    {
        List<Node> column = Level(2, -2, -1, 0, 1);
        // Indices 0 to 3 are the x 2 column at z -2 to 1; indices 4 to 6 are x -2 at z -2, -1 and
        // 0.
        column.AddRange(new[] { Scenes.Tile(-2, -2), Scenes.Tile(-2, -1), Scenes.Tile(-2, 0) });
        RealNormalDraggable block = Draggable<RealNormalDraggable>(new Vector3(2, 0, -2));
        block.allowedNodes = new List<Node>();
        Setup(block);
        Draggable old = Draggable<Draggable>(new Vector3(-2, 0, -2));
        old.allowedNodes = new List<Node>();
        old.triggerOnDrag = new GameObject[0];
        Scenes.Activate(old);
        Frames(1);
        Assert.Equal(block.gameObject, column[0].GetOccupiedBy());

        // A release at z 0.3 settles on column[2] at z 0, and occupancy moves from column[0] to
        // the new tile.
        Drag(new Vector3(2, 0, -2), new Vector3(2, 0, 0.3f));
        Frames(30);
        Assert.True(PartPos(block) == column[2].GetPosition());
        Assert.Equal(block.gameObject, column[2].GetOccupiedBy());
        Assert.Null(column[0].GetOccupiedBy());

        // The older block released at z -0.8 ends on column[5] at z -1.
        Drag(new Vector3(-2, 0, -2), new Vector3(-2, 0, -0.8f));
        Frames(2);
        Assert.True(PartPos(old) == column[5].GetPosition());
    }

    [Fact]
    public void C1_BlockLeansAgainstThePlayer()
    {
        Level(1, -1);
        RealNormalDraggable block = Draggable<RealNormalDraggable>(new Vector3(1, 0, -1));
        block.allowedNodes = new List<Node>();
        Setup(block);
        Frames(1);
        Animator anim = Scenes.player.GetComponentInChildren<Animator>();

        // The drag heads toward x 0.3, into the player's tile at (0, -1). The block tilts and the
        // player's animator gets isInDanger; after release the flag clears and the block returns
        // to its tile.
        foreach (float x in new[] { 1, 0.9f, 0.3f })
        {
            EngineDriver.SetMouse(Pixel(new Vector3(x, 0, -1)), true);
            Frames(1);
        }
        Frames(3);
        Assert.NotEqual(Quaternion.identity, block.transform.GetChild(0).rotation);
        Assert.Equal(true, anim.parameters["isInDanger"]);

        EngineDriver.SetMouse(Pixel(new Vector3(0.3f, 0, -1)), false);
        Frames(30);
        Assert.Equal(false, anim.parameters["isInDanger"]);
        Assert.True(PartPos(block) == new Vector3(1, 0, -1));
    }

    [Fact]
    public void C1_OldBlockLeansTowardItsBlockerAlongX()
    {
        Level(-1, -1);
        Draggable old = Draggable<Draggable>(new Vector3(-1, 0, -1));
        old.allowedNodes = new List<Node>();
        old.triggerOnDrag = new GameObject[0];
        Scenes.Activate(old);
        Frames(1);
        foreach (float x in new[] { -1, -0.9f, -0.3f })
        {
            EngineDriver.SetMouse(Pixel(new Vector3(x, 0, -1)), true);
            Frames(1);
        }
        // The drag is still held when this is checked; the part's up vector must tip toward +x by
        // more than 0.05.
        Assert.True((old.transform.GetChild(0).rotation * Vector3.up).x > 0.05f);
    }

    [Fact]
    public void C2_SlideAlongAnAxis()
    {
        Level(0);
        ScaleRecorder scaled = Scenes.Make("Scaled", null, false, true).AddComponent<ScaleRecorder>();
        RealFloatingDraggable slider = Draggable<RealFloatingDraggable>(new Vector3(-2, 0, 2));
        slider.axis = AxisUtil.Axis.X;
        slider.maxRelPos = 3;
        slider.blockers = new[] { Scenes.Make("Blocker", null, false, true) };
        slider.blockers[0].transform.position = new Vector3(0, 0, 2);
        slider.scaleOnDrag = new[] { scaled.gameObject };
        Setup(slider);
        ScaleRecorder oldScaled = Scenes.Make("OldScaled", null, false, true).AddComponent<ScaleRecorder>();
        floatingDraggable old = Draggable<floatingDraggable>(new Vector3(-2, 0, -3));
        old.moveIn = new Vector3(1, 0, 0);
        old.maxRelPos = new Vector3(3, 0, 0);
        old.triggerOnDrag = new GameObject[0];
        old.blockers = new[] { Scenes.Make("OldBlocker", null, false, true) };
        old.blockers[0].transform.position = new Vector3(0, 0, -3);
        old.scaleOnDrag = new[] { oldScaled.gameObject };
        Scenes.Activate(old);
        Frames(1);

        // The drag to x 1 passes the blocker at x 0, but the part stops at an offset of 2. The
        // scalable receives the same 2.
        Drag(new Vector3(-2, 0, 2), new Vector3(1, 0, 2));
        Frames(30);
        Assert.Equal(2, PartPos(slider).x - slider.transform.position.x, 3);
        Assert.Equal(2, scaled.total, 3);

        Drag(new Vector3(-2, 0, -3), new Vector3(-0.6f, 0, -3));
        // In the older slider, the drag of 1.4 becomes 1 and its scalable gets 1. The next drag
        // starts from the part's new place at x -1 and stops at the blocker, at an offset of 2.
        Assert.Equal(1, PartPos(old).x - old.transform.position.x, 3);
        Assert.Equal(1, oldScaled.total, 3);
        Drag(new Vector3(-1, 0, -3), new Vector3(1, 0, -3));
        Assert.Equal(2, PartPos(old).x - old.transform.position.x, 3);
    }

    // Three parts along x that slide along z: the first one to one, the second the other way, the
    // third kept in place by the shadow (no lights reach it).
    static RealInvertedDraggable Group()
    {
        Level(0);
        // The parts sit 1.5 units apart along x and slide along z; relation i belongs to child i.
        RealInvertedDraggable group = Draggable<RealInvertedDraggable>(new Vector3(-2, 0, -3), Vector3.zero, new Vector3(1.5f, 0, 0), new Vector3(3, 0, 0));
        group.axis = AxisUtil.Axis.Z;
        group.roundTo = 1;
        group.blockingRends = new Renderer[0];
        group.wssLights = new WssLight[0];
        group.relations = new[] { Relation(1, -2, 2, false), Relation(-1, -2, 2, false), Relation(1, -2, 2, true) };
        Setup(group);
        Frames(1);
        return group;
    }

    static RealInvertedDraggable.Relation Relation(float scale, float min, float max, bool lockWithShadow)
    {
        return new RealInvertedDraggable.Relation { scale = scale, minRelPos = min, maxRelPos = max, lockWithShadow = lockWithShadow, triggerOnDrag = new GameObject[0] };
    }

    [Fact]
    public void C3_LinkedParts()
    {
        RealInvertedDraggable group = Group();
        // The raw drag of 1.4 is rounded to 1; the mirrored part goes to -1 and the shadow-locked
        // part stays at 0.
        Drag(new Vector3(-2, 0, -3), new Vector3(-2, 0, -1.6f));
        Frames(20);
        Assert.Equal(1, group.transform.GetChild(0).localPosition.z, 3);
        Assert.Equal(-1, group.transform.GetChild(1).localPosition.z, 3);
        Assert.Equal(0, group.transform.GetChild(2).localPosition.z, 3);

        // The older InvertedDraggable needs a camera that does not look along its vertical plane.
        Camera.main.transform.rotation = Quaternion.Euler(30, 45, 0);
        // Rotating the offset (0, 0, -20) by the camera's own rotation places the camera 20 units
        // behind the origin along its forward axis, so it still looks at the origin. Pixel follows
        // the new pose.
        Camera.main.transform.position = Camera.main.transform.rotation * new Vector3(0, 0, -20);
        InvertedDraggable old = OldGroup(AxisUtil.Axis.Z, 1, new Vector3(1.5f, 0, 0), 0.5f, false);
        Frames(1);
        Drag(new Vector3(-2, 0, 2), new Vector3(-2, 0, 3.7f));
        // The drag of 3.7 - 2 = 1.7 rounds to 2, and the second part, at scale 0.5, moves 1.
        Assert.Equal(2, old.transform.GetChild(0).localPosition.z, 3);
        Assert.Equal(1, old.transform.GetChild(1).localPosition.z, 3);
    }

    [Fact]
    public void C3_TriggeredMidDragStillSnaps()
    {
        RealInvertedDraggable group = Group();
        for (int i = 0; i <= 5; i++)
        {
            // Five steps of 0.28 bring the cursor to z -1.6 while the button is held. The group is
            // then triggered in the middle of the drag and must still snap to 1 and -1 after
            // release.
            EngineDriver.SetMouse(Pixel(new Vector3(-2, 0, -3 + i * 0.28f)), true);
            Frames(1);
        }
        ((Triggerable)group).Trigger(Scenes.player.gameObject);
        EngineDriver.SetMouse(Pixel(new Vector3(-2, 0, -1.6f)), false);
        Frames(20);
        Assert.Equal(1, group.transform.GetChild(0).localPosition.z, 3);
        Assert.Equal(-1, group.transform.GetChild(1).localPosition.z, 3);
    }

    // The started level with a 3 x 3 turnable at (-1.5, 2.5) that snaps to angleToLock.
    static RealDraggableRotate Turnable(byte angleToLock)
    {
        Level(0);
        RealDraggableRotate turn = Draggable<RealDraggableRotate>(new Vector3(-1.5f, 0, 2.5f));
        // The part is scaled to 3 x 3 so that a cursor one unit from the pivot is still over it.
        turn.transform.GetChild(0).localScale = new Vector3(3, 1, 3);
        turn.objectsToScale = turn.objectsToRotateOpposite = new GameObject[0];
        turn.angleToLock = angleToLock;
        Setup(turn);
        return turn;
    }

    [Fact]
    public void C4_Turn()
    {
        RealDraggableRotate turn = Turnable(90);
        GameObject wheel = Scenes.Make("Wheel");
        wheel.AddComponent<Rigidbody>();
        ExampleWheelController spin = wheel.AddComponent<ExampleWheelController>();
        spin.acceleration = 30;
        spin.motionVectorRenderer = Scenes.Make("Motion", wheel.transform, false, true).AddComponent<Renderer>();
        // The motion renderer gets a material without a shader so that its _MotionAmount property
        // can be read back.
        spin.motionVectorRenderer.material = new Material((Shader)null);
        Scenes.Activate(spin);
        Frames(1);

        // A quarter circle around the pivot, counterclockwise seen from above, then held still.
        for (int i = 0; i <= 15; i++)
        {
            // The angle is capped at 10 steps of 9 degrees, so the cursor reaches 90 degrees in
            // ten frames and then holds for five. The yaw of 279 is read before release; after
            // release it settles at 270.
            float a = System.Math.Min(i, 10) * 9 * Mathf.Deg2Rad;
            EngineDriver.SetMouse(Pixel(turn.transform.position + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a))), true);
            Frames(1);
        }
        Assert.Equal(279, turn.transform.GetChild(0).eulerAngles.y, 1);
        EngineDriver.SetMouse(Vector3.zero, false);
        // The up arrow is held for the ten frames; the wheel's rotation and _MotionAmount are
        // checked after them.
        EngineDriver.SetKey(KeyCode.UpArrow, true);
        Frames(10);
        Assert.Equal(270, turn.transform.GetChild(0).eulerAngles.y, 3);
        Assert.Equal(0.1f, (float)spin.motionVectorRenderer.material.properties["_MotionAmount"], 3);
        Assert.NotEqual(Quaternion.identity, wheel.transform.rotation);
    }

    // The cursor held a frame at each angle (degrees) on a circle round the turnable's pivot,
    // then released for two seconds.
    static void Flick(RealDraggableRotate turn, params float[] degrees)
    {
        Frames(1);
        foreach (float d in degrees)
        {
            float a = d * Mathf.Deg2Rad;
            EngineDriver.SetMouse(Pixel(turn.transform.position + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a))), true);
            Frames(1);
        }
        EngineDriver.SetMouse(Vector3.zero, false);
        Frames(60);
    }

    [Fact]
    public void C4_FlickAcrossTheSeamCoastsAFewDegrees()
    {
        RealDraggableRotate turn = Turnable(45);
        // Clockwise seen from above, across the pivot's +x side (where the cursor angle wraps),
        // released the frame after.
        Flick(turn, -24, -16, -8, 2);
        Assert.Equal(315, turn.transform.GetChild(0).eulerAngles.y, 3);
    }

    [Fact]
    public void C5_GrabColour()
    {
        Level(2, -2);
        RealNormalDraggable block = Draggable<RealNormalDraggable>(new Vector3(2, 0, -2));
        block.allowedNodes = new List<Node>();
        Renderer look = Scenes.Make("Look", block.transform.GetChild(0), false, true).AddComponent<Renderer>();
        look.material = new Material((Shader)null);
        // Kept in a local so that both colour checks read the same material.
        Material material = look.material;
        material.SetColor("_Color", new Color(1, 0, 0));
        look.gameObject.AddComponent<ColorChanger>().grabColor = Color.blue;
        Setup(block);
        Frames(1);

        EngineDriver.SetMouse(Pixel(new Vector3(2, 0, -2)), true);
        // Pressing on the block turns the colour blue for as long as the press lasts; ten frames
        // after release the original red is back.
        Frames(10);
        Assert.True(material.GetColor("_Color") == Color.blue);
        EngineDriver.SetMouse(Pixel(new Vector3(2, 0, -2)), false);
        Frames(10);
        Assert.True(material.GetColor("_Color") == new Color(1, 0, 0));
    }

    // During-sound hand-back and snap-back.
    [Fact]
    public void C1_C2_DuringSoundsGoBackToThePoolOnce()
    {
        Level(2, -2, -1);
        Draggable old = Draggable<Draggable>(new Vector3(2, 0, -2));
        old.allowedNodes = new List<Node>();
        old.triggerOnDrag = new GameObject[0];
        old.duringSound = "OpenMenu";
        Scenes.Activate(old);
        floatingDraggable slider = Draggable<floatingDraggable>(new Vector3(-2, 0, 2));
        slider.moveIn = new Vector3(1, 0, 0);
        slider.maxRelPos = new Vector3(2, 0, 0);
        slider.triggerOnDrag = slider.blockers = new GameObject[0];
        slider.duringSound = "CloseMenu";
        Scenes.Activate(slider);
        Frames(1);
        Drag(new Vector3(2, 0, -2), new Vector3(2, 0, -1));
        Drag(new Vector3(-2, 0, 2), new Vector3(-1, 0, 2));
        Frames(40);
        // Other users take both finished sources from the pool and hold them silent a frame.
        List<AudioSource> done = new List<AudioSource>(System.Array.FindAll(EngineDriver.FindAll<AudioSource>(), s => s.clip && s.clip.name.EndsWith("Menu")));
        // Exactly one source is expected for each clip ending in "Menu", one from the block and
        // one from the slider.
        Assert.Equal(2, done.Count);
        // Takes sources from SoundManager until both finished sources have been handed out; the
        // loop has no cap and ends only when each has been seen.
        for (int taken = 0; taken < 2;) if (done.Contains(SoundManager.GetBlankAudioSource())) taken++;
        Frames(1);
        // After one frame, twenty more requests must hand out neither source, so each one went
        // back to the pool only once.
        for (int i = 0; i < 20; i++) Assert.DoesNotContain(SoundManager.GetBlankAudioSource(), done);
    }

    [Fact]
    public void C2_SnapBackTellsItsScalables()
    {
        Level(0);
        ScaleRecorder scaled = Scenes.Make("Scaled", null, false, true).AddComponent<ScaleRecorder>();
        floatingDraggable old = Draggable<floatingDraggable>(new Vector3(-2, 0, -3));
        old.moveIn = new Vector3(1, 0, 0);
        old.maxRelPos = new Vector3(3, 0, 0);
        old.triggerOnDrag = old.blockers = new GameObject[0];
        old.scaleOnDrag = new[] { scaled.gameObject };
        old.snapBackOnRelease = true;
        Scenes.Activate(old);
        Frames(1);
        Drag(new Vector3(-2, 0, -3), new Vector3(-0.5f, 0, -3));
        Frames(30);
        // After a drag of 1.5 and release, the part returns to offset 0, and the scalable's total
        // comes back to about 0, so the return is reported as well as the drag.
        Assert.Equal(0, PartPos(old).x - old.transform.position.x, 3);
        Assert.Equal(0, scaled.total, 2);
    }
}
