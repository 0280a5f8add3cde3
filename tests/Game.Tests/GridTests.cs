/*
 * Tests the tile graph and what moves over it: node links and occupancy, click and drag walking
 * with terrain costs and feedback markers, walkers, light-sensitive phantoms and doorways. Level
 * wraps the scene builder so that extra objects are created while scene 2 is built, before the
 * title card is hidden, and node arrays captured by its lambda are filled at that point. Probe
 * counts Trigger and Untrigger calls separately, and Button hooks one to a node's trigger. Pooled
 * reads the first child of a PoolManager pool to check the click feedback markers. Results are
 * read through static Player and Node queries after advancing frames.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Records what a trigger hands on.
public class Probe : MonoBehaviour, Triggerable
{
    /// <summary>
    /// Unlike a net counter, these keep both counts, so a test can tell one trigger and one
    /// untrigger apart from none.
    /// </summary>
    public int on, off;
    void Triggerable.Trigger(GameObject by) { on++; }
    void Triggerable.Untrigger(GameObject by) { off++; }
}

[Collection("Game")]
public class GridTests : GameTest
{
    // The host level (player on (0,-1), a tile at (0,0), the exit on (0,1)) plus what extra adds
    // as the scene loads, started by the title card's button.
    static void Level(System.Action extra = null)
    {
        // Null extra is skipped by ?.Invoke; the builder stays installed for the rest of the test,
        // which GameTest resets for the next one.
        EngineDriver.sceneBuilder = i => { Scenes.Build(i); if (i == 2) extra?.Invoke(); };
        BootToLevel();
        Scenes.ui.HideTitleCard();
    }

    /// <summary>
    /// Returned in z order, so [0] is (x, -1), [1] is (x, 0) and [2] is (x, 1).
    /// </summary>
    static Node[] Column(int x) { return new[] { Scenes.Tile(x, -1), Scenes.Tile(x, 0), Scenes.Tile(x, 1) }; }

    static Probe NewProbe() { return Scenes.Make("Probe", null, false, true).AddComponent<Probe>(); }

    // A trigger on the node whose triggered object records the calls.
    static Probe Button(Node node)
    {
        Probe probe = NewProbe();
        node.trigger = Scenes.Make("Button", null, false, true).AddComponent<Trigger>();
        node.trigger.triggeredObjects = new List<GameObject> { probe.gameObject };
        // The trigger fires on entry and untriggers on leaving, and triggersMultiple is set as
        // well.
        node.trigger.untrigger = node.trigger.triggersMultiple = true;
        return probe;
    }

    /// <summary>
    /// Reads from the first PoolManager found and only the first child of the given pool. Tests use
    /// pool 1 for a reached tile, pool 2 for an unreachable click and pool 3 for a click while the
    /// player is disabled.
    /// </summary>
    static GameObject Pooled(byte pool) { return EngineDriver.FindAll<PoolManager>()[0].pools[pool].transform.GetChild(0).gameObject; }

    static Walker MakeWalker(Node on, Vector2 direction)
    {
        GameObject go = Scenes.Make("Walker");
        go.transform.position = on.GetPosition();
        Walker walker = go.AddComponent<Walker>();
        Scenes.Make("Model", go.transform, false, true).AddComponent<Animator>();
        walker.allowedNodes = new List<Node>();
        walker.disallowedNodes = new List<Node>();
        walker.direction = direction;
        // The lists and the direction are set before Scenes.Activate; the Model child carries the
        // Animator.
        return Scenes.Activate(walker);
    }

    [Fact]
    public void B1_NodeGraph()
    {
        Node a = Scenes.Tile(0, 0), b = Scenes.Tile(1, 0), c = Scenes.Tile(2, 0);
        Frames(1);
        // Tiles one unit apart link only to their neighbours, so a and c, two units apart, are not
        // linked.
        Assert.True(a.IsConnectedTo(b) && b.IsConnectedTo(c) && c.IsConnectedTo(b));
        Assert.False(a.IsConnectedTo(c));

        // A deactivated node drops its links both ways and is no longer found by GetNodeAt;
        // re-enabling it relinks after one frame.
        b.gameObject.SetActive(false);
        Assert.False(a.IsConnectedTo(b) || c.IsConnectedTo(b));
        Assert.Null(Node.GetNodeAt(new Vector3(1, 0, 0)));
        b.gameObject.SetActive(true);
        Frames(1);
        Assert.True(a.IsConnectedTo(b) && b.IsConnectedTo(c));
        Assert.Equal(b, Node.GetNodeAt(new Vector3(1, 0, 0)));

        c.transform.position = new Vector3(5, 0, 0);
        // After c is moved five units away, RecalculateEdges drops its link to b.
        c.RecalculateEdges(true);
        Assert.False(b.IsConnectedTo(c));

        GameObject block = Scenes.Make("Block", null, false, true);
        block.AddComponent<Block>();
        Frames(1);
        Assert.Equal(block, a.GetOccupiedBy());
        block.transform.position = new Vector3(1, 0, 0);
        Frames(1);
        Assert.Null(a.GetOccupiedBy());
        Assert.Equal(block, b.GetOccupiedBy());

        GameObject hider = Scenes.Make("Hider", null, false, true);
        // The hider at (0.4, 0.2) is nearest to a, which it disables. Moved to (1.2, -0.3), it
        // disables b instead, a comes back, and a links to c, which now sits at x -1.
        hider.transform.position = new Vector3(0.4f, 0, 0.2f);
        hider.AddComponent<DisableMyNode>();
        Frames(2);
        Assert.False(a.gameObject.activeSelf);
        Assert.False(b.IsConnectedTo(a));
        hider.transform.position = new Vector3(1.2f, 0, -0.3f);
        c.transform.position = new Vector3(-1, 0, 0);
        c.RecalculateEdges(true);
        Frames(2);
        Assert.True(a.gameObject.activeSelf && a.IsConnectedTo(c));
        Assert.False(b.gameObject.activeSelf);
    }

    [Fact]
    public void B2_ClickToWalk()
    {
        Node[] right = null;
        Level(() => right = Column(1));
        Probe button = Button(right[1]);
        Click(TilePixel(1, 0));
        Frames(3);
        // The corner tile is cut: the player walks the diagonal from (0,-1) to (1,0).
        Vector3 pos = Player.GetPlayerPosition();
        // After 3 frames the player is on the line x - z = 1 between (0, -1) and (1, 0), past x
        // 0.2, so it did not walk through the corner tile.
        Assert.True(pos.x > 0.2f && Mathf.Abs(pos.x - pos.z - 1) < 1e-3f);
        Frames(20);
        Assert.Equal(right[1], Player.GetCurrentNode());
        Assert.Equal(Player.GetPlayer().gameObject, right[1].GetOccupiedBy());
        Assert.Null(Scenes.nodes[0].GetOccupiedBy());
        Assert.Equal(new Vector3(1, 0, 0), Player.GetPlayerPosition());
        Assert.True(Pooled(1).activeSelf);
        Assert.Equal(right[1].GetClickPosition(), Pooled(1).transform.position);
        Assert.Equal(1, button.on);
        // Walking off the button's tile to (1, 1) brings the untrigger.
        Click(TilePixel(1, 1));
        Frames(10);
        Assert.Equal(1, button.off);
    }

    [Fact]
    public void B2_PathCostsAndTerrainSpeed()
    {
        Node[] right = null;
        Level(() =>
        {
            right = Column(1);
            TerrainManager terrain = Scenes.Make("Terrain").AddComponent<TerrainManager>();
            terrain.terrains = new[] { new TerrainManager.TerrainType { name = "Mud", cost = 3 } };
            Scenes.Activate(terrain);
            Scenes.nodes[0].terrain = Scenes.nodes[1].terrain = "Mud";
            // An unknown terrain name falls back to cost 1; the mud start tile is asserted at 13.
            right[0].terrain = "Unknown";
        });
        Assert.Equal(1, right[0].GetPathfindingCost());
        Assert.Equal(13, Scenes.nodes[0].GetPathfindingCost());
        EngineDriver.SetMouse(TilePixel(1, 1), false);
        Frames(1);
        Click(TilePixel(1, 1));
        // The mud tile (0,0) is passed by for the way round through (1,-1).
        Assert.Equal(right[1], right[0].GetNextNode());
        Assert.Null(Scenes.nodes[1].GetNextNode());
        // Speed 4 on mud of cost 3 gives 4/3 units a second.
        Vector3 before = Player.GetPlayerPosition();
        Frames(3);
        // Moving 0.1333 in three frames at 4/3 units a second means three frames are 0.1 seconds
        // here.
        Assert.Equal(0.1333f, Vector3.Distance(before, Player.GetPlayerPosition()), 3);
    }

    [Fact]
    public void B2_RepeatFailAndWaitFeedback()
    {
        Node far = null;
        Level(() => far = Scenes.Tile(-2, 2));
        EngineDriver.SetMouse(TilePixel(0, 0), false);
        Frames(1);
        // A second click on the same target raises the speed from 4 to 5.
        Click(TilePixel(0, 0));
        Assert.Equal(4, Player.GetSpeed());
        Click(TilePixel(0, 0));
        Assert.Equal(5, Player.GetSpeed());
        Frames(20);
        // (-2, 2) is not linked to the host tiles, so the click shows the pool 2 marker there; the
        // player then turns to face the tile.
        Click(TilePixel(-2, 2));
        Assert.True(Pooled(2).activeSelf);
        Assert.Equal(far.GetClickPosition(), Pooled(2).transform.position);
        Frames(20);
        Vector3 facing = Player.GetPlayer().transform.rotation * Vector3.right;
        Assert.True(Vector3.Distance(facing, Vector3.Normalize(far.GetPosition() - Player.GetPlayerPosition())) < 0.01f);

        // With the player disabled, a click shows the pool 3 marker at the player's tile, and the
        // player stays on nodes[1], where the first clicks took it.
        GameController.SetPlayerDisabled(true);
        Click(TilePixel(0, -1));
        Assert.True(Pooled(3).activeSelf);
        Assert.Equal(Scenes.nodes[0].GetClickPosition(), Pooled(3).transform.position);
        Frames(20);
        Assert.Equal(Scenes.nodes[1], Player.GetCurrentNode());
    }

    [Fact]
    public void B2_DragInAndStopOnOwnTile()
    {
        Node[] right = null;
        Level(() => right = Column(1));
        EngineDriver.SetMouse(TilePixel(0, -1), true);
        Frames(1);
        // Dragging with the button held onto (1, -1) makes it the target; dragging back onto the
        // start tile and releasing leaves the player exactly there, with (1, -1) free.
        EngineDriver.SetMouse(TilePixel(1, -1), true);
        Frames(3);
        Assert.Equal(right[0], Player.GetTargetNode());
        EngineDriver.SetMouse(TilePixel(0, -1), true);
        Frames(20);
        EngineDriver.SetMouse(TilePixel(0, -1), false);
        Frames(1);
        Assert.Equal(Scenes.nodes[0], Player.GetCurrentNode());
        Assert.Equal(new Vector3(0, 0, -1), Player.GetPlayerPosition());
        Assert.Null(right[0].GetOccupiedBy());
    }

    [Fact]
    public void B2_FootstepByTerrain()
    {
        Level();
        Footstepper feet = Scenes.player.transform.GetChild(0).gameObject.AddComponent<Footstepper>();
        Frames(1);
        feet.DoFootstep(1);
        AudioSource step = System.Array.Find(EngineDriver.FindAll<AudioSource>(), s => s.isPlaying && s.clip && s.clip.name == "Step");
        // The step sound is placed at the foot offset (0.1, 0, 0.11) rotated by the foot's
        // rotation. It is stopped so that the next check cannot see it.
        Assert.Equal(feet.transform.position + feet.transform.rotation * new Vector3(0.1f, 0, 0.11f), step.transform.position);
        step.Stop();
        Scenes.nodes[0].terrain = "Unknown";
        // On an unknown terrain no Step clip plays.
        feet.DoFootstep(0);
        Assert.DoesNotContain(EngineDriver.FindAll<AudioSource>(), s => s.isPlaying && s.clip && s.clip.name == "Step");
    }

    [Fact]
    public void B2_MousePositionOnScaledCamera()
    {
        Level();
        GameController game = GameController.GetInstance();
        game.hasCameraScalingIssue = true;
        game.mainCam.rect = new Rect(0.1f, 0.05f, 0.8f, 0.9f);
        EngineDriver.SetMouse(new Vector3(300, 400, 0), false);
        Assert.Equal(new Vector3(192, 304, 0), Util.GetMousePosition());
        // With mainCam cleared, the mouse position still comes out as (192, 304).
        game.mainCam = null;
        Assert.Equal(new Vector3(192, 304, 0), Util.GetMousePosition());
    }

    [Fact]
    public void B2_TileRemovedUnderStandingPlayer()
    {
        Level();
        Frames(1);
        // Deactivating the player's own tile unlinks it and leaves the player with no current
        // node.
        Scenes.nodes[0].gameObject.SetActive(false);
        Assert.False(Scenes.nodes[1].IsConnectedTo(Scenes.nodes[0]));
        Assert.Null(Player.GetCurrentNode());
    }

    [Fact]
    public void B3_Walker()
    {
        Node[] right = null;
        Level(() => right = Column(1));
        Probe button = Button(right[1]);
        Walker walker = MakeWalker(right[2], new Vector2(0, -1));
        // After 8 frames the walker already occupies (1, 0) and has freed (1, 1), before it
        // reaches the tile's position.
        Frames(8);
        Assert.Equal(walker.gameObject, right[1].GetOccupiedBy());
        Assert.Null(right[2].GetOccupiedBy());
        Frames(10);
        Assert.Equal(1, button.on);
        Assert.Equal(right[1].GetPosition(), walker.transform.position);
        // The button untriggers once the walker moves on to (1, -1).
        Frames(30);
        Assert.Equal(1, button.off);
        Assert.Equal(right[0], walker.GetNode());
        // Right of (1,-1) is the player's tile and ahead is nothing, so it turns back.
        Frames(10);
        Assert.Equal(right[1], walker.GetNode());
        Assert.Equal(1, walker.transform.position.x, 4);
    }

    [Fact]
    public void B3_WalkerLosesItsTile()
    {
        Node[] right = null;
        Level(() => right = Column(1));
        Walker walker = MakeWalker(right[2], new Vector2(0, -1));
        Node lone = Scenes.Tile(-2, 2);
        Walker ghost = MakeWalker(lone, new Vector2(1, 0));
        ghost.disappearWithNode = true;
        Node pen = Scenes.Tile(-3, 0), gate = Scenes.Tile(-4, 0);
        // The only tile listed as its gate is disallowed, so this walker never moves.
        MakeWalker(pen, new Vector2(1, 0)).disallowedNodes.Add(gate);
        Frames(10);
        // Past the midpoint its tile goes: it falls back to the tile it came from and holds it.
        right[1].gameObject.SetActive(false);
        Assert.Equal(right[2], walker.GetNode());
        Assert.Equal(walker.gameObject, right[2].GetOccupiedBy());

        lone.gameObject.SetActive(false);
        // A walker with disappearWithNode is hidden with its tile and shown again when the tile
        // returns.
        Assert.False(ghost.gameObject.activeSelf);
        lone.gameObject.SetActive(true);
        Assert.True(ghost.gameObject.activeSelf);

        // A walker that never moved (nowhere to go) has no target: its tile still drops its links.
        pen.gameObject.SetActive(false);
        Assert.Empty(gate.GetNeighbors());
    }

    [Fact]
    public void B3_GhostWalkerRefindsItsLayer()
    {
        Level();
        Scenes.Tile(-2, 2);
        Node[] ghostTiles = new Node[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject go = Scenes.Make("GhostTile");
            go.transform.position = new Vector3(-2, 0, 2);
            Scenes.Make("Center", go.transform, false, true);
            ghostTiles[i] = go.AddComponent<Node>();
            // Both ghost tiles sit on layer 1 at the same place as the plain tile at (-2, 2); only
            // the first is activated here.
            ghostTiles[i].layer = 1;
        }
        Scenes.Activate(ghostTiles[0]);
        Walker walker = MakeWalker(ghostTiles[0], new Vector2(1, 0));
        // The walker's layer is set after activation and must match the ghost tiles for it to find
        // the replacement.
        walker.layer = 1;
        Frames(2);
        // Its ghost tile is swapped for another at the same place: it stands on that one.
        ghostTiles[0].gameObject.SetActive(false);
        Scenes.Activate(ghostTiles[1]);
        Frames(1);
        Assert.Equal(ghostTiles[1], walker.GetNode());
    }

    // A phantom on start heading down (-z), lit only by a light at lightAt.
    static Phantom MakePhantom(Node start, Vector3 lightAt, float range)
    {
        WssLight light = Scenes.Make("Light").AddComponent<WssLight>();
        light.levelIsOptimized = true;
        light.range = range;
        light.transform.position = lightAt;
        Scenes.Activate(light);
        GameObject go = Scenes.Make("Phantom");
        go.transform.position = start.GetPosition();
        GameObject ghost = Scenes.Make("Ghost", go.transform, false, true);
        // Ghost is added before Tombstone, so it is child 0, which the tests read.
        Scenes.Make("Inner", ghost.transform, false, true);
        ghost.AddComponent<Animator>();
        Scenes.Make("Tombstone", go.transform, false, true);
        Phantom phantom = go.AddComponent<Phantom>();
        phantom.wssLights = new[] { light };
        phantom.blockingRends = new Renderer[0];
        // Allowed and disallowed share one empty array until a test replaces disallowedNodes.
        phantom.allowedNodes = phantom.disallowedNodes = new Node[0];
        phantom.direction = new Vector2(0, -1);
        return Scenes.Activate(phantom);
    }

    [Fact]
    public void B4_Phantom()
    {
        Node[] right = null;
        Level(() => right = Column(1));
        Probe button = Button(right[1]);
        Phantom phantom = MakePhantom(right[2], right[0].GetPosition(), 0.3f);
        WssLight light = phantom.wssLights[0];
        GameObject go = phantom.gameObject, ghost = go.transform.GetChild(0).gameObject;
        // Disallowing the host's middle tile keeps the phantom on the right column.
        phantom.disallowedNodes = new Node[] { Scenes.nodes[1] };
        Frames(20);
        Assert.Equal(go, right[1].GetOccupiedBy());
        Assert.Null(right[2].GetOccupiedBy());

        // Lighting the phantom's tile hides the ghost and triggers the button there; moving the
        // light away brings the ghost back at (1, 0) and untriggers the button.
        light.transform.position = right[1].GetPosition();
        Frames(1);
        Assert.False(ghost.activeSelf);
        Assert.Equal(1, button.on);
        light.transform.position = right[0].GetPosition();
        Frames(1);
        Assert.True(ghost.activeSelf);
        Assert.Equal(1, button.off);
        Assert.Equal(right[1].GetPosition(), ghost.transform.position);
        // (1,-1) is lit, so the ghost walks only (1,0) and (1,1).
        Frames(60);
        Assert.Null(right[0].GetOccupiedBy());
    }

    [Fact]
    public void B4_PhantomStepsBackFromLightAfterHandOver()
    {
        Node[] right = null;
        Level(() => right = Column(1));
        // Lights the way from (1,1) to (1,0) between z 0.05 and 0.45 only, past the hand-over at 0.5.
        Transform ghost = MakePhantom(right[2], new Vector3(2, 0, 0.25f), Mathf.Sqrt(1.04f) - 0.5f).transform.GetChild(0);
        float lowest = 1;
        // Over 40 frames the ghost's lowest z must fall between 0.4 and 0.5: it gets below the 0.5
        // mark into the lit stretch but steps back before 0.4.
        for (int i = 0; i < 40; i++) { Frames(1); lowest = Mathf.Min(lowest, ghost.position.z); }
        Assert.InRange(lowest, 0.4f, 0.5f);
    }

    [Fact]
    public void B4_PhantomWaitsForAnAllowedNodeUnderItsTombstone()
    {
        Node[] right = null;
        Level(() => right = Column(1));
        Node variant = Scenes.Tile(1, 1);
        variant.gameObject.SetActive(false);
        Phantom phantom = MakePhantom(right[2], right[2].GetPosition(), 1);
        // The variant sits at the same place as right[2] but is disallowed, so after the swap the
        // phantom holds no node and does not occupy it.
        phantom.disallowedNodes = new[] { variant };
        Frames(1);
        // The tile under the tombstone is swapped for a variant the phantom may not take.
        right[2].gameObject.SetActive(false);
        variant.gameObject.SetActive(true);
        Frames(2);
        Assert.Null(phantom.GetNode());
        Assert.Null(variant.GetOccupiedBy());
    }

    [Fact]
    public void B5_Doorway()
    {
        Doorway door = null, other = null;
        Node back = null;
        WssLight lantern = null;
        Probe start = null, enter = null, moved = null, exit = null;
        Level(() =>
        {
            // A player that carries a lantern, in place of the host's.
            Scenes.player.gameObject.SetActive(false);
            GameObject body = Scenes.Make("Player");
            body.transform.position = Scenes.nodes[0].GetPosition();
            Player player = body.AddComponent<Player>();
            Scenes.Make("Model", body.transform, false, true).AddComponent<Animator>();
            lantern = Scenes.Make("Lantern", body.transform, false, true).AddComponent<WssLight>();
            lantern.levelIsOptimized = true;
            // The lantern's range of 2 is the value the doorway dims during the transition and
            // restores after it.
            lantern.range = 2;
            Scenes.Activate(player);
            back = Scenes.Tile(-2, 1);
            door = Scenes.nodes[1].gameObject.AddComponent<Doorway>();
            other = Scenes.Tile(-2, 2).gameObject.AddComponent<Doorway>();
            // The index 0 slot of connectedDoorways is filled, so door leads to other.
            door.connectedDoorways[0] = other;
            door.delay = 1;
            door.triggerOnTransitionStart = new[] { (start = NewProbe()).gameObject };
            door.triggerOnEnter = new[] { (enter = NewProbe()).gameObject };
            door.triggeredObjects = new[] { (moved = NewProbe()).gameObject };
            other.triggerOnExit = new[] { (exit = NewProbe()).gameObject };
        });
        Click(TilePixel(0, 0));
        // Fifteen frames after the click the transition has started: the player is disabled, the
        // start probe has fired and the lantern is dimmed.
        Frames(15);
        Assert.True(GameController.GetPlayerDisabled());
        Assert.Equal(1, start.on);
        Assert.True(lantern.range < 2);
        Frames(15);
        Assert.Equal(other.GetComponent<Node>(), Player.GetCurrentNode());
        Assert.Equal(new Vector3(-2, 0, 2), Player.GetPlayerPosition());
        // Enter, the moved objects and the far door's exit each fire once after the hand-over.
        Assert.Equal(new[] { 1, 1, 1 }, new[] { enter.on, moved.on, exit.on });
        Frames(40);
        Assert.False(GameController.GetPlayerDisabled());
        // Forty frames later the player is free again, on `back`, the tile next to the far door,
        // and the lantern is back to 2.
        Assert.Equal(back, Player.GetCurrentNode());
        Assert.Equal(2, lantern.range, 3);
    }

    [Fact]
    public void B2_MissingFeedbackPool()
    {
        Level();
        GameObject wait = Pooled(3);
        // The wait marker is taken out of its pool and clickWalkIdx is set to 9. A disabled click
        // must leave the detached marker inactive, and an enabled click must still walk to
        // nodes[1].
        wait.transform.SetParent(null);
        GameController.GetInstance().clickWalkIdx = 9;
        GameController.SetPlayerDisabled(true);
        Click(TilePixel(0, 0));
        Assert.False(wait.activeSelf);
        GameController.SetPlayerDisabled(false);
        Click(TilePixel(0, 0));
        Frames(10);
        Assert.Equal(Scenes.nodes[1], Player.GetCurrentNode());
    }
}
