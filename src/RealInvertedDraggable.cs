/*
 * Moves all the direct children of this object together along one axis. Each child moves by one
 * shared displacement times its relation's scale, and is clamped to that relation's limits. A
 * click raycasts to find the grabbed child. Update then projects the cursor onto a plane and
 * passes the result through GetDraggableAxisVal and SetDraggablePosition. A child marked
 * lockWithShadow holds still while it is in shadow and records the movement it missed in offsets.
 * On release, the first child snaps to roundTo, shadow-locked children snap to their own grids,
 * and node edges are rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;

public class RealInvertedDraggable : RealDraggable {
    private const float FRICTION = 6f;
    /// <summary>
    /// One entry per child, in child order. SetDraggablePosition indexes this array with every
    /// child index, so it must have at least as many entries as there are children.
    /// </summary>
    public Relation[] relations;
    [System.Serializable]
    public class Relation {
        public float scale;
        public bool lockWithShadow;
        public GameObject[] triggerOnDrag;
        public Triggerable[] triggerables;
        /// <summary>
        /// Limits on the child's local coordinate along the axis, not on how far it has moved.
        /// </summary>
        public float minRelPos;
        public float maxRelPos;
    }
    public AxisUtil.Axis axis;
    /// <summary>
    /// Snap grid for the first child on release. A value of 0.1 or less turns snapping off for it.
    /// </summary>
    public float roundTo;

    public GameObject[] blockers;
    public Renderer[] blockingRends;
    public WssLight[] wssLights;

    public string chainDragSound;

    private GameObject[] objectsToMove;
    private Triggerable[] triggerables;
    /// <summary>
    /// Tracked local positions of the children. A shadow-locked child that is in shadow keeps its
    /// old entry while the others move.
    /// </summary>
    private Vector3[] allPositions;
    private Plane floorPlane;
    /// <summary>
    /// Index of the grabbed child, or -1 when the click hit no child.
    /// </summary>
    private sbyte draggingIdx;

    private Vector3 startLocation;

    /// <summary>
    /// Gap between the cursor's point on the plane and the grabbed child's position, so the child
    /// keeps that gap instead of jumping to the cursor.
    /// </summary>
    private Vector3 movementBuffer;

    /// <summary>
    /// Shared displacement that each shadow-locked child missed while in shadow, plus any
    /// correction made when it was snapped on release.
    /// </summary>
    private float[] offsets;

    private float amount;
    private bool sliding;
    private bool settled;

    void Awake() {
        base.Awake();
        colorChangers = new ColorChanger[0];

        objectsToMove = new GameObject[transform.childCount];
        offsets = new float[objectsToMove.Length];
        for (byte i = 0; i < transform.childCount; i++) {
            objectsToMove[i] = transform.GetChild(i).gameObject;
            offsets[i] = 0;
        }

        if (objectsToMove.Length > 0) {
            // Forces the first child's scale to 1, so the shared displacement equals the first
            // child's own movement.
            relations[0].scale = 1;
        }

        for (byte i = 0; i < relations.Length; i++) {
            // Resolves the Triggerable of each drag target once. A target without one leaves a
            // null entry.
            relations[i].triggerables = new Triggerable[relations[i].triggerOnDrag.Length];
            for (byte j = 0; j < relations[i].triggerOnDrag.Length; j++) {
                relations[i].triggerables[j] = relations[i].triggerOnDrag[j].GetComponent<Triggerable>();
            }
        }

        allPositions = new Vector3[objectsToMove.Length];
        // Rebuilds the node list from every child's Node components, inactive ones included.
        nodes = new List<Node>(nodes.Count);
        for (byte i = 0; i < objectsToMove.Length; i++) {
            nodes.AddRange(objectsToMove[i].transform.GetComponentsInChildren<Node>(true));
            allPositions[i] = objectsToMove[i].transform.localPosition;
        }

        // Dragging reads the cursor on a plane through this object that holds the drag axis; for
        // the Y axis the plane's normal is along X, and every other axis uses a horizontal plane.
        switch (axis) {
            case AxisUtil.Axis.Y:
                floorPlane = new Plane(new Vector3(1, 0, 0), transform.position);
                break;
            case AxisUtil.Axis.X:
            default:
                floorPlane = new Plane(new Vector3(0, 1, 0), transform.position);
                break;
        }
    }

    void Update() {
        base.Update();

        // Moves only while held, and only if canMoveWithPlayer is set or the player is not
        // standing on one of these nodes.
        if (isDraggable && clickHolding && (canMoveWithPlayer || !nodes.Contains(Player.GetCurrentNode()))) {
            settled = false;
            if (dragging) {
                // Starts from the grabbed child's tracked position, so only the axis component is
                // replaced.
                Vector3 pos = allPositions[draggingIdx];

                for (byte i = 0; i < nodes.Count; i++) {
                    nodes[i].RecalculateEdges(true);
                }

                Ray ray = Camera.main.ScreenPointToRay(Util.GetMousePosition());
                float dist;
                if (floorPlane.Raycast(ray, out dist)) {
                    pos = AxisUtil.SetAxisValue(axis, pos, GetDraggableAxisVal(ray.GetPoint(dist)));
                    SetDraggablePosition(pos, draggingIdx);
                }
            } else if ((Util.GetMousePosition() - clickStartLocation).sqrMagnitude > SQR_CLICK_DISTANCE) {
                StartDrag();
            }
        }
    }

    /// <summary>
    /// Turns a cursor point into the grabbed child's target coordinate, keeping both its own limits
    /// and the first child's limits. Example: the child has scale 2 and limits [-5,5], the first
    /// child has limits [-1,1], and both sit at 0. A cursor value of 3 gives rel 1.5, the first
    /// child is clamped to 1, and the result is 1*2 = 2.
    /// </summary>
    float GetDraggableAxisVal(Vector3 clickPoint) {
        // Restict desired position to relative position limits of dragging draggable
        float val = Mathf.Min(relations[draggingIdx].maxRelPos, Mathf.Max(relations[draggingIdx].minRelPos, AxisUtil.GetAxisValue(axis, clickPoint - transform.position - movementBuffer)));

        if (draggingIdx != 0) {
            // Unscale relative position
            float rel = val - AxisUtil.GetAxisValue(axis, allPositions[draggingIdx]);
            // With a zero scale, rel is left undivided, but it is multiplied by zero below, so the
            // child stays at its current value.
            if (relations[draggingIdx].scale != 0) {
                rel /= relations[draggingIdx].scale;
            }

            // Restict rel pos to relative position limits of prime draggable
            float primePos = Mathf.Min(relations[0].maxRelPos, Mathf.Max(relations[0].minRelPos, rel + AxisUtil.GetAxisValue(axis, allPositions[0])));

            // Calculate new rel
            rel = primePos - AxisUtil.GetAxisValue(axis, allPositions[0]);

            // Calculate new desired position and restrict again by relative limits of dragging draggable
            return Mathf.Min(relations[draggingIdx].maxRelPos, Mathf.Max(relations[draggingIdx].minRelPos, rel * relations[draggingIdx].scale + AxisUtil.GetAxisValue(axis, allPositions[draggingIdx])));
        } else {
            return val;
        }
    }

    /// <summary>
    /// Divides the indexed child's move by that child's scale to get the shared displacement, then
    /// applies that displacement times each child's own scale. If the driving child is
    /// shadow-locked and in shadow, nothing moves at all.
    /// </summary>
    void SetDraggablePosition(Vector3 position, sbyte index) {
        if (relations[index].lockWithShadow && PortalMonolith.IsInShadow(objectsToMove[index].transform.position, wssLights, blockingRends, true, 0.7f, 0.7f)) {
            return;
        }

        float rel = AxisUtil.GetAxisValue(axis, position - allPositions[index]);
        if (relations[index].scale != 0) {
            rel /= relations[index].scale;
        }

        for (byte i = 0; i < allPositions.Length; i++) {
            if (!relations[i].lockWithShadow || !PortalMonolith.IsInShadow(objectsToMove[i].transform.position, wssLights, blockingRends, true, 0.7f, 0.7f)) {
                float newPos = Mathf.Min(relations[i].maxRelPos, Mathf.Max(relations[i].minRelPos, rel * relations[i].scale + AxisUtil.GetAxisValue(axis, allPositions[i])));
                allPositions[i] = AxisUtil.SetAxisValue(axis, allPositions[i], newPos);
                objectsToMove[i].transform.localPosition = allPositions[i];
            } else {
                // A locked child in shadow keeps its place and records the unscaled displacement
                // instead.
                offsets[i] += rel;
            }
        }

        // myPos mirrors the first child's position.
        myPos = allPositions[0];
    }

    void OnMouseDown() {
        StartClick();
    }

    void OnMouseUp() {
        if (dragging) {
            EndDrag();
        } else {
            EndClick();
        }
    }

    void StartClick() {
        if (isDraggable && (canMoveWithPlayer || !nodes.Contains(Player.GetCurrentNode()))) {
            Ray ray = Camera.main.ScreenPointToRay(Util.GetMousePosition());
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit)) {
                GameObject g = hit.collider.gameObject;
                draggingIdx = -1;
                // Walks up from the hit collider until an ancestor is one of the moving children.
                // If the hit object is not under any child, the click starts nothing.
                while (draggingIdx < 0 && g) {
                    draggingIdx = (sbyte)System.Array.IndexOf(objectsToMove, g);
                    g = g.transform.parent ? g.transform.parent.gameObject : null;
                }
                if (draggingIdx < 0) {
                    return;
                }
                // startLocation records where the grabbed child was when the click began.
                startLocation = allPositions[draggingIdx];
            }
            if (relations[draggingIdx].lockWithShadow && PortalMonolith.IsInShadow(objectsToMove[draggingIdx].transform.position, wssLights, blockingRends, true, 0.7f, 0.7f)) {
                return;
            }

            // Reached only after a child was found and is not held by shadow.
            base.StartClick();

            float dist;
            if (floorPlane.Raycast(ray, out dist)) {
                // Measured against the grabbed child's position, so Update can subtract it to
                // cancel the grab point.
                movementBuffer = ray.GetPoint(dist) - transform.position - allPositions[draggingIdx];
            }

            // Fires the triggerables of every relation, whichever child was grabbed. EndClick and
            // EndDrag untrigger the same set.
            for (byte i = 0; i < relations.Length; i++) {
                for (byte j = 0; j < relations[i].triggerables.Length; j++) {
                    relations[i].triggerables[j].Trigger(gameObject);
                }
            }
        }
    }

    void EndClick() {
        // Read before base.EndClick, which may change it. Untriggers run only when the click was
        // being held.
        var wasClickHolding = clickHolding;
        base.EndClick();

        if (wasClickHolding) {
            for (byte i = 0; i < relations.Length; i++) {
                for (byte j = 0; j < relations[i].triggerables.Length; j++) {
                    relations[i].triggerables[j].Untrigger(gameObject);
                }
            }
        }
    }

    protected override void EndDrag() {
        base.EndDrag();

        for (byte i = 0; i < relations.Length; i++) {
            for (byte j = 0; j < relations[i].triggerables.Length; j++) {
                relations[i].triggerables[j].Untrigger(gameObject);
            }
        }

        Vector3 desiredPos = allPositions[0];
        if (roundTo > 0.1f) {
            // Rounds to the nearest multiple of roundTo. Example: roundTo 1 turns 2.4 into 2.
            desiredPos = AxisUtil.SetAxisValue(axis, desiredPos, Mathf.Round(AxisUtil.GetAxisValue(axis, desiredPos) / roundTo) * roundTo);
        }
        // Sends the snapped first-child position through the shared displacement, so the other
        // children shift by their scaled share.
        SetDraggablePosition(desiredPos, 0);

        for (byte i = 0; i < objectsToMove.Length; i++) {
            // Inconsistencies may have came in from shado box moving normally (before locked with shadow)
            if (relations[i].lockWithShadow) {
                // A shadow-locked part is snapped on a grid of roundTo times its own scale; a zero
                // scale or roundTo leaves it unsnapped.
                float round = Mathf.Abs(roundTo * relations[i].scale);
                if (round > 0) {
                    allPositions[i] = AxisUtil.SetAxisValue(axis, allPositions[i], Mathf.Round(AxisUtil.GetAxisValue(axis, allPositions[i]) / round) * round);
                }

                // Any gap between the tracked and the actual position goes into offsets, and then
                // the child is moved onto its tracked position.
                float difference = AxisUtil.GetAxisValue(axis, allPositions[i] - objectsToMove[i].transform.localPosition);
                offsets[i] += difference;

                objectsToMove[i].transform.localPosition = allPositions[i];
            }
        }

        // Rebuilds edges once the final positions are set.
        for (byte i = 0; i < nodes.Count; i++) {
            nodes[i].RecalculateEdges(true);
        }
    }
}
