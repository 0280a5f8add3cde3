/*
 * Drags a group of child objects together along one axis. The child the player grabs follows the
 * mouse, and every other child moves by the same step times its Relation scale, each clamped to
 * its own range. Children marked lockWithShadow stay put whenever PortalMonolith reports them in
 * shadow. A press starts a click; mouse motion past a tiny screen distance turns it into a drag;
 * release ends whichever is active, and a click also activates a ClickDetector that belongs to the
 * group's nodes. Drag end rounds child 0 to the grid, which moves the group, then re-snaps the
 * shadow-locked children; being triggered toggles whether the group can be dragged.
 */
using System.Collections.Generic;
using UnityEngine;

public class InvertedDraggable : MonoBehaviour, Triggerable {

    [System.Serializable]
    public class Relation {
        /// <summary>
        /// Multiplier on the group step for the matching child; a negative value moves that child
        /// the opposite way. relations[i] pairs with child i, so there must be at least as many
        /// relations as children.
        /// </summary>
        public float scale;
        public bool lockWithShadow;
        public GameObject[] triggerOnDrag;

        public Triggerable[] triggerables;

        /// <summary>
        /// Absolute local axis values, not offsets from the start.
        /// </summary>
        public float minRelPos;
        public float maxRelPos;
    }

    /// <summary>
    /// Squared distance in screen pixels, compared against Input.mousePosition, so almost any mouse
    /// motion during a hold starts a drag.
    /// </summary>
    private static float SQR_CLICK_DISTANCE = .05f;

    public AxisUtil.Axis axis;
    public float roundTo;

    public bool canMoveWithPlayer;
    public bool isDraggable = true;

    public Relation[] relations;
    public GameObject[] triggerOnDrag;
    public GameObject[] blockers;
    public Renderer[] blockingRends;
    public WssLight[] wssLights;

    public string grabSound;
    public string startDragSound;
    public string duringSound;
    public string releaseClickSound;
    public string releaseDragSound;
    public string chainDragSound;
    public float pitchVariance;
    public float duringSoundFadeTime = 1f;

    private List<Node> allNodes = new List<Node>();
    
    private GameObject[] objectsToMove;
    private Triggerable[] triggerables;
    private Vector3[] allPositions;

    private Plane floorPlane;
    
    private bool dragging;
    /// <summary>
    /// −1 while StartClick searches for the grabbed child; being an sbyte, it can only index up to
    /// 127 children.
    /// </summary>
    private sbyte draggingIdx;
    private Vector3 startLocation;
    private Vector3 movementBuffer;

    private AudioSource duringSource;

    //Click vars
    private bool clickHolding = false;
    private Vector3 clickStartLocation;
    private Vector3 dragStartLocation;

    //Visual Effects
    private ColorChanger[] colorChangers;
    private float duringSoundFadeOutTimer;
    private float duringSoundVolume;

    //Inner outline renders
    private RenderedObject[] renderedObjects;
    protected Color[] renderedObjectDefaultColors;

    /// <summary>
    /// Collects, per child, the steps it missed while locked in shadow, plus the rounding
    /// correction applied at drag end.
    /// </summary>
    private float[] offsets;

    void Awake() {
        // An empty array, so the colour loops below do nothing.
        colorChangers = new ColorChanger[0];
        objectsToMove = new GameObject[transform.childCount];
        offsets = new float[objectsToMove.Length];
        for (byte i = 0; i < transform.childCount; i++) {
            objectsToMove[i] = transform.GetChild(i).gameObject;
            offsets[i] = 0;
        }

        if (objectsToMove.Length > 0) {
            // Child 0 always follows the mouse one to one; EndDrag uses it as the reference for
            // grid rounding.
            relations[0].scale = 1f;
        }

        for (byte i = 0; i < relations.Length; i++) {
            relations[i].triggerables = new Triggerable[relations[i].triggerOnDrag.Length];
            for (byte j = 0; j < relations[i].triggerOnDrag.Length; j++) {
                relations[i].triggerables[j] = relations[i].triggerOnDrag[j].GetComponent<Triggerable>();
            }
        }
        
        //Get all nodes and their positions;
        allPositions = new Vector3[objectsToMove.Length];
        for (byte i = 0; i < objectsToMove.Length; i ++) {
            
            Node[] nods = objectsToMove[i].transform.GetComponentsInChildren<Node>(true);
            for (byte j = 0; j < nods.Length; j++) {
                allNodes.Add(nods[j]);
            }

            allPositions[i] = objectsToMove[i].transform.localPosition;
        }

        // The drag plane holds the drag axis: vertical for Y and Z, horizontal for X.
        switch (axis) {

            case AxisUtil.Axis.Y:
            default:
                floorPlane = new Plane(new Vector3(1f, 0f, 0f), transform.position);
                break;
            case AxisUtil.Axis.X:
                floorPlane = new Plane(new Vector3(0f, 1f, 0f), transform.position);
                break;
        }
    }

    void Start() {
        triggerables = new Triggerable[triggerOnDrag.Length];
        for (byte i = 0; i < triggerOnDrag.Length; i++) {
            triggerables[i] = triggerOnDrag[i].GetComponent<Triggerable>();
        }
    }

    void Update () {
        if (isDraggable) {
            //Check for held click
            if (canMoveWithPlayer || !allNodes.Contains(Player.GetCurrentNode())) {
                if (clickHolding && dragging) {

                    Vector3 newPos = allPositions[draggingIdx];

                    //Recalculate edges along whole group
                    for (byte i = 0; i < allNodes.Count; i++) {
                        allNodes[i].RecalculateEdges(true);
                    }
                    
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    float d;

                    if (floorPlane.Raycast(ray, out d)) {
                        // Projects the mouse onto the axis, removes the grab offset and clamps the
                        // result to the grabbed child's own range.
                        float dist = Mathf.Min(relations[draggingIdx].maxRelPos, Mathf.Max(relations[draggingIdx].minRelPos, AxisUtil.GetAxisValue(axis, (ray.GetPoint(d) - transform.position) - movementBuffer)));
                        newPos = AxisUtil.SetAxisValue(axis, newPos, dist);

                        SetDraggablePosition(newPos, draggingIdx);
                    }
                }
                //If held
                else if (clickHolding && (Input.mousePosition - clickStartLocation).sqrMagnitude > SQR_CLICK_DISTANCE) {
                    StartDrag();
                }
            }
        }

        //If sound is still going after drag, fade it


        
        if (duringSource && dragging == false) {
            if (duringSource.isPlaying && duringSource.volume > 0) {
                duringSoundFadeOutTimer -= Time.deltaTime;
                duringSource.volume = duringSoundVolume * (duringSoundFadeOutTimer / duringSoundFadeTime);
            } else {
                SoundManager.ReturnAudioSource(duringSource);
                duringSource = null;
            }
            
        }
    }

    void OnMouseDown() {
        if (isDraggable) {
            StartClick();
        }
    }

    void OnMouseUp() {
        //If end dragging
        if (dragging) {
            EndDrag();
        } else {
            //If end click
            EndClick();
        }
    }

    private void SetDraggablePosition(Vector3 position, sbyte index) {

        // If the grabbed child is locked in shadow, no child in the group moves.
        if (relations[index].lockWithShadow && PortalMonolith.IsInShadow(objectsToMove[index].transform.position, wssLights, blockingRends, true, 0.7f, 0.7f)) {
            return;
        }

        // Turns the grabbed child's step into a scale-1 group step. Example: the grabbed child has
        // scale 2 and moves +1, so dist is 0.5; child 0 then moves +0.5 and a child with scale −1
        // moves −0.5, each clamped to its own range.
        float dist = AxisUtil.GetAxisValue(axis, position - allPositions[index]);

        // A zero scale skips the division and leaves the step as it is.
        if (relations[index].scale != 0f) {
            dist /= relations[index].scale;
        }

        for (byte i = 0; i < allPositions.Length; i++) {
            //Check for in shadow
            if (!relations[i].lockWithShadow || !PortalMonolith.IsInShadow(objectsToMove[i].transform.position, wssLights, blockingRends, true, 0.7f, 0.7f)) {
                float val = System.Math.Min(relations[i].maxRelPos, System.Math.Max(relations[i].minRelPos, dist * relations[i].scale + AxisUtil.GetAxisValue(axis, allPositions[i])));

                allPositions[i] = AxisUtil.SetAxisValue(axis, allPositions[i], val );
                objectsToMove[i].transform.localPosition = allPositions[i];
            } else {
                //Handle offset when in shadow
                offsets[i] += dist;
            }
        }
        
    }

    private void StartClick() {
        if (isDraggable) {
            if (canMoveWithPlayer || !allNodes.Contains(Player.GetCurrentNode())) {

                //Raycast to get the hit object
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                // Uses the nearest collider along the ray, with no distance limit.
                if (Physics.Raycast(ray, out hit)) {
                    GameObject cur = hit.collider.gameObject;

                    //Move through parents to find which one is actually draggable
                    //This gives us the index of the child that's draggable
                    draggingIdx = -1;
                    // Climbs from the hit collider through its parents until one of them is a
                    // direct child of this object; a hit under none of them starts nothing.
                    while(draggingIdx < 0 && cur != null) {
                        draggingIdx = (sbyte)System.Array.IndexOf(objectsToMove, cur);
                        cur = cur.transform.parent ? cur.transform.parent.gameObject : null;
                    }
                    if (draggingIdx < 0) {
                        return;
                    }

                    startLocation = allPositions[draggingIdx];
                }

                //Check if this is going to be dragged: check shadow, buffer to mouse, and disable input
                if (!relations[draggingIdx].lockWithShadow || !PortalMonolith.IsInShadow(objectsToMove[draggingIdx].transform.position, wssLights, blockingRends, true, 0.7f, 0.7f)) {
                    //Set click holding to true and disable input

                    clickHolding = true;
                    // Screen-space press position, used by Update to detect that a drag has
                    // started.
                    clickStartLocation = Input.mousePosition;
                    GameController.SetInputDisabled(true);

                    float d;

                    if (floorPlane.Raycast(ray, out d)) {
                        // Offset from the mouse hit to the grabbed child, measured relative to
                        // this object, so the child does not jump.
                        movementBuffer = ray.GetPoint(d) - transform.position - allPositions[draggingIdx];
                    }

                    // Pitch is picked at random within ±pitchVariance of 1.
                    SoundManager.PlaySound(grabSound, -1, Random.Range(1f - pitchVariance, 1f + pitchVariance));

                    //Do object trigger stuff
                    for (byte i = 0; i < relations.Length; i++) {
                        for (byte j = 0; j < relations[i].triggerables.Length; j++) {
                            relations[i].triggerables[j].Trigger(this.gameObject);
                        }
                    }

                    for (byte i = 0; i < triggerables.Length; i++) {
                        triggerables[i].Trigger(this.gameObject);
                    }

                    //Do visual stuff
                    for (byte i = 0; i < colorChangers.Length; i++) {
                        colorChangers[i].ChangeColorForward();
                    }
                }
            }
        }
    }

    private void EndClick() {
        if (clickHolding) {
            // Runs only for a press that never became a drag. It undoes the grab's triggers and
            // colours and enables input again.
            clickHolding = false;

            //Enable input
            GameController.SetInputDisabled(false);

            SoundManager.PlaySound(releaseClickSound);

            //Do trigger stuff
            for (byte i = 0; i < relations.Length; i++) {
                for (byte j = 0; j < relations[i].triggerables.Length; j++) {
                    relations[i].triggerables[j].Untrigger(this.gameObject);
                }
            }

            for (byte i = 0; i < triggerables.Length; i++) {
                triggerables[i].Untrigger(this.gameObject);
            }

            //End visual stuff
            for (byte i = 0; i < colorChangers.Length; i++) {
                colorChangers[i].ChangeColorBackward();
            }
        }

        //Do click detector if click detector is available
        RaycastHit[] hits;
        // Runs even when StartClick refused the hold; the first hit within 50 units whose
        // ClickDetector's node belongs to the group is activated.
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        hits = Physics.RaycastAll(ray, 50f);

        for (byte i = 0; i < hits.Length; i++) {
            ClickDetector component = hits[i].collider.transform.GetComponent<ClickDetector>();
            if (component && allNodes.Contains(component.GetNode())) {
                component.Activate();
                break;
            }
        }
    }

    private void StartDrag () {
        dragging = true;

        dragStartLocation = Input.mousePosition;

        SoundManager.PlaySound(startDragSound, -1, Random.Range(1f - pitchVariance, 1f + pitchVariance));

        //Disable all nodes connected to this
        Node.DisconnectGroup(allNodes);

        // A source still fading from the last drag goes back to the pool before the new one.
        SoundManager.ReturnAudioSource(duringSource);
        // The starting volume is stored so that the fade after release can scale from it.
        duringSource = SoundManager.GetAudioSource(duringSound);
        if (duringSource) {
            duringSource.loop = true;
            duringSource.Play();
            duringSoundFadeOutTimer = duringSoundFadeTime;
            duringSoundVolume = duringSource.volume;
        }
    }

    private void EndDrag() {
        // Clearing both flags returns the group to idle, and Update then starts the sound fade.
        clickHolding = false;
        dragging = false;

        //Enable input
        GameController.SetInputDisabled(false);

        SoundManager.PlaySound(releaseDragSound);

        if (duringSource) {
            duringSource.loop = false;
        }

        //Do trigger stuff
        for (byte i = 0; i < relations.Length; i++) {
            for (byte j = 0; j < relations[i].triggerables.Length; j++) {
                relations[i].triggerables[j].Untrigger(this.gameObject);
            }
        }

        // The plain triggerOnDrag list gets Untrigger, as the relation lists do, undoing the grab.
        for (byte i = 0; i < triggerables.Length; i++) {
            triggerables[i].Untrigger(this.gameObject);
        }

        //Do visual stuff
        for (byte i = 0; i < colorChangers.Length; i++) {
            colorChangers[i].ChangeColorBackward();
        }

        //Spring back over the top
        Vector3 newPos = allPositions[0];
        // Example: roundTo 1 with child 0 at 2.6 gives 3, and SetDraggablePosition passes the +0.4
        // step to every child, scaled and clamped.
        if (roundTo > .1f) {
            newPos = AxisUtil.SetAxisValue(axis, newPos, Mathf.Round(AxisUtil.GetAxisValue(axis, newPos) / roundTo) * roundTo);
        }
        SetDraggablePosition(newPos, 0);
        
        for (byte i = 0; i < objectsToMove.Length; i++) {
            if (relations[i].lockWithShadow) {

                // A shadow-locked child snaps to its own grid, |roundTo × scale|; roundTo 1 with
                // scale −0.5 gives steps of 0.5. A zero grid leaves it unsnapped.
                float roundTo2 = Mathf.Abs(roundTo * relations[i].scale);
                if (roundTo2 > 0) {
                    allPositions[i] = AxisUtil.SetAxisValue(axis, allPositions[i], Mathf.Round(AxisUtil.GetAxisValue(axis, allPositions[i]) / roundTo2) * roundTo2);
                }

                // The distance the snap moved the child is added to its offset.
                offsets[i] += AxisUtil.GetAxisValue(axis, allPositions[i] - objectsToMove[i].transform.localPosition);
                objectsToMove[i].transform.localPosition = allPositions[i];
            }
        }
        
        // Edges are recalculated only after every position has settled.
        for (byte i = 0; i < allNodes.Count; i++) {
            allNodes[i].RecalculateEdges(true);
        }
    }

    /// <summary>
    /// Trigger and Untrigger both flip isDraggable.
    /// </summary>
    void Triggerable.Trigger(GameObject triggeredBy) {
        isDraggable = !isDraggable;
    }

    void Triggerable.Untrigger(GameObject triggeredBy) {
        isDraggable = !isDraggable;
    }
}
