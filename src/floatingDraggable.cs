/*
 * Lets the player drag one child object along the axes enabled in moveIn, inside the box from
 * minRelPos to maxRelPos, which active blockers can narrow. OnMouseDown records where the mouse
 * grabbed the child and sets dragging. Update then projects the mouse onto a fixed plane every
 * frame, clamps the result, moves the child and reports each signed step to the scalables.
 * OnMouseUp either rounds the position to the roundTo grid or starts a timed slide back to zero,
 * and treats a release close to the press position as a click on a ClickDetector that belongs to
 * its own nodes. Drag start and end send Trigger and Untrigger to the triggerOnDrag objects and
 * flip the colour changers, and being triggered toggles whether it can be dragged.
 */
using UnityEngine;
using System.Collections.Generic;

public class floatingDraggable : MonoBehaviour, Triggerable {

    /// <summary>
    /// Squared distance, so .0025 means 0.05 units; a release closer than this to the press
    /// position counts as a click, not a drag.
    /// </summary>
    private static float SQR_DISTANCE_FOR_DRAG = .0025f;
    private static byte BLEND_WEIGHT_PER_FRAME = 7;
    /// <summary>
    /// Per-axis mask: a component of 1 lets the mouse drive that axis, and 0 keeps the current
    /// value. moveIn.x == 1 also switches the drag plane in Awake.
    /// </summary>
    public Vector3 moveIn;
    public bool canMoveWithPlayer = true;

    /// <summary>
    /// Given as offsets from the child's starting local position; Awake adds that position so the
    /// two fields become absolute local bounds.
    /// </summary>
    public Vector3 minRelPos;
    public Vector3 maxRelPos;
    public Vector3[] lockRelPoses;
    public bool lockToGrid = true;
    /// <summary>
    /// Grid step per axis used on release; a component at or below 0.1 leaves that axis unrounded.
    /// </summary>
    public Vector3 roundTo = new Vector3(1, 1, 1);
    public GameObject[] triggerOnDrag;
    public GameObject[] scaleOnDrag;
    public bool snapBackOnRelease;
    public float snapBackTime = 0.5f;
    public GameObject[] blockers;
    public bool isDraggable = true;

    //Sound effect names
    public string grabSound;
    public string duringSound;
    public string releaseSound;

    private GameObject objectToMove;
    private Plane floorPlane;
    private Vector3 startLocation;

    /// <summary>
    /// All Node components under this object, inactive ones included; their edges are recalculated
    /// whenever the child moves.
    /// </summary>
    private Node[] nodes;

    /// <summary>
    /// The child's local position as tracked here; it is written to the transform at the end of
    /// every Update.
    /// </summary>
    private Vector3 myPos;
    private bool dragging = false;
    private bool wasDragging = false;
    private bool locked = false;
    private float timeHolding = 0f;

    /// <summary>
    /// Offset between the mouse hit and the child at grab time, so the child does not jump to the
    /// cursor.
    /// </summary>
    private Vector3 movementBuffer;


    private List<Triggerable> triggerables;
    private List<Scalable> scalables;
    /// <summary>
    /// Signed length of the last step, passed to every scalable.
    /// </summary>
    private float amount;

    private float snapBackTimer = 0f;

    /// <summary>
    /// Positions relative to this object, captured once in Awake, so blockers that move later are
    /// still tested at their old spots.
    /// </summary>
    private Vector3[] blockerPositions;
    private Vector3 currentMinPos;
    private Vector3 currentMaxPos;

    private AudioSource duringSource;
    private ColorChanger[] colorChangers;

    void Awake() {
        Debug.LogError("Old floatingDraggable! " + this.gameObject);
        // The default normal is X, so the mouse is projected onto a vertical plane through this
        // object; when X is draggable the plane becomes horizontal so that mouse motion can reach
        // X.
        floorPlane = new Plane(new Vector3(1f, 0f, 0f), transform.position);

        if (moveIn.x == 1) {
            floorPlane = new Plane(new Vector3(0f, 1f, 0f), transform.position);
        }

        // The first child is the moved object, so at least one child is required.
        objectToMove = transform.GetChild(0).gameObject;
        startLocation = objectToMove.transform.localPosition;
        
        nodes = this.GetComponentsInChildren<Node>(true);

        minRelPos += objectToMove.transform.localPosition;
        maxRelPos += objectToMove.transform.localPosition;

        blockerPositions = new Vector3[blockers.Length];

        for (byte i = 0; i < blockers.Length; i++) {
            blockerPositions[i] = blockers[i].transform.position - transform.position;
        }

        myPos = startLocation;
    }

    void Start() {
        triggerables = new List<Triggerable>(triggerOnDrag.Length);
        for (byte i = 0; i < triggerOnDrag.Length; i++) {
            triggerables.Add(triggerOnDrag[i].GetComponent<Triggerable>());
        }

        if (scaleOnDrag != null) {
            scalables = new List<Scalable>(scaleOnDrag.Length);
            for (byte i = 0; i < scaleOnDrag.Length; i++) {
                scalables.Add(scaleOnDrag[i].GetComponent<Scalable>());
            }
        }

        colorChangers = GetComponentsInChildren<ColorChanger>();
    }
    
    void Update() {
        // A locked object falls through to the release and snap-back branch even while held.
        if (isDraggable && dragging && !locked) {
            // wasDragging makes the grab effects below run once per drag, on its first frame.
            if (!wasDragging) {
                //Do these things once per drag start
                wasDragging = dragging;

                for (byte i = 0; i < triggerables.Count; i++) {
                    triggerables[i].Trigger(this.gameObject);
                }

                for (byte i = 0; i < colorChangers.Length; i ++) {
                    colorChangers[i].ChangeColorForward();
                }

                SoundManager.PlaySound(grabSound);
                // A source still playing out from the last drag is handed back first.
                SoundManager.ReturnAudioSource(duringSource);
                // GetAudioSource can return null, which the check below allows for.
                duringSource = SoundManager.GetAudioSource(duringSound);

                if (duringSource) {
                    duringSource.loop = true;
                    duringSource.Play();
                }

            }

            Vector3 pos = myPos;

            for (byte i = 0; i < nodes.Length; i++) {
                nodes[i].RecalculateEdges(true);
            }

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            float d;
            if (floorPlane.Raycast(ray, out d)) {
                pos = ray.GetPoint(d);

                // Turns the world hit into the child's intended local position: first subtract
                // this object's position, then subtract the grab offset. Rotation and scale are
                // not taken into account.
                pos -= transform.position;

                pos -= movementBuffer;

                // Limits restart from the configured box every frame, then each active blocker
                // narrows them.
                currentMinPos = minRelPos;
                currentMaxPos = maxRelPos;

                //Clamp position to not go through blockers
                for (byte i = 0; i < blockerPositions.Length; i++) {
                    if (blockers[i].active) {
                        // Per axis, a blocker between the lower limit and the current position
                        // raises the lower limit, and one between the current position and the
                        // upper limit lowers it. Example: min 0, max 4, myPos.x 2, blocker at 3
                        // gives max 3, so a target of 3.7 clamps to 3.
                        if (blockerPositions[i].x > currentMinPos.x && blockerPositions[i].x <= myPos.x) {
                            currentMinPos.x = blockerPositions[i].x;
                        }
                        if (blockerPositions[i].y > currentMinPos.y && blockerPositions[i].y <= myPos.y) {
                            currentMinPos.y = blockerPositions[i].y;
                        }
                        if (blockerPositions[i].z > currentMinPos.z && blockerPositions[i].z <= myPos.z) {
                            currentMinPos.z = blockerPositions[i].z;
                        }

                        if (blockerPositions[i].x < currentMaxPos.x && blockerPositions[i].x >= myPos.x) {
                            currentMaxPos.x = blockerPositions[i].x;
                        }
                        if (blockerPositions[i].y < currentMaxPos.y && blockerPositions[i].y >= myPos.y) {
                            currentMaxPos.y = blockerPositions[i].y;
                        }
                        if (blockerPositions[i].z < currentMaxPos.z && blockerPositions[i].z >= myPos.z) {
                            currentMaxPos.z = blockerPositions[i].z;
                        }


                    }
                }

                pos = new Vector3(Mathf.Min(Mathf.Max(pos.x, currentMinPos.x), currentMaxPos.x),
                                  Mathf.Min(Mathf.Max(pos.y, currentMinPos.y), currentMaxPos.y),
                                  Mathf.Min(Mathf.Max(pos.z, currentMinPos.z), currentMaxPos.z));

                // Masked step: for moveIn (0,0,1), myPos (0,1,2) and pos (0.5,1,2.6), t = (0,1,2)
                // + (0,0,2.6) − (0,1,2) = (0,0,0.6).
                Vector3 t = Vector3.Scale(myPos, new Vector3(1f, 1f, 1f) - moveIn) + Vector3.Scale(pos, moveIn) - myPos;
                myPos = Vector3.Scale(myPos, new Vector3(1f, 1f, 1f) - moveIn) + Vector3.Scale(pos, moveIn);

                ReportStep(t);
            }
        } else {

            // Release edge, run once after a drag ends.
            if (wasDragging && !dragging) {
                wasDragging = dragging;
                for (byte i = 0; i < triggerables.Count; i++) {
                    triggerables[i].Untrigger(this.gameObject);
                }

                for (byte i = 0; i < colorChangers.Length; i++) {
                    colorChangers[i].ChangeColorBackward();
                }
            }

            // Each frame lerps from zero toward the already-shrunk myPos by timer/snapBackTime, so
            // the motion eases out. It lands exactly on zero, not on startLocation, when the timer
            // runs out.
            if (snapBackTimer > 0) {
                Vector3 t = myPos;
                snapBackTimer -= Time.deltaTime;
                if (snapBackTimer <= 0) {
                    myPos = Vector3.zero;
                    for (byte i = 0; i < nodes.Length; i++) {
                        nodes[i].RecalculateEdges(true);
                    }
                } else {
                    myPos = Vector3.Lerp(Vector3.zero, myPos, (snapBackTimer / snapBackTime));
                }

                // Each step of the slide is reported to the scalables, as the drag's are.
                ReportStep(myPos - t);
            }
        }
       objectToMove.transform.localPosition = myPos;

        // After OnMouseUp clears loop, the source is handed back once it finishes playing.
        if (duringSource && !duringSource.isPlaying) {
            SoundManager.ReturnAudioSource(duringSource);
            duringSource = null;
        }
    }

    // Reports a step to the scalables as a signed length. Adding .001 keeps zero components from
    // zeroing the product, so for a single-axis step the sign follows that axis: 0.6 gives +0.6
    // and −0.6 gives −0.6.
    private void ReportStep(Vector3 t) {
        amount = Vector3.Magnitude(t) * Mathf.Sign((t.x + .001f) * (t.y + .001f) * (t.z + .001f));
        if (scalables != null) {
            for (byte i = 0; i < scalables.Count; i++) {
                scalables[i].Scale(amount, this.gameObject);
            }
        }
    }

    void OnMouseDown() {
        // The press position, compared on release to tell a click from a drag, so a refused grab
        // is released as a click.
        startLocation = myPos;
        // Refuses the grab when dragging is off, or when the player stands on one of this object's
        // nodes and canMoveWithPlayer is false.
        if (!isDraggable || (!canMoveWithPlayer && System.Array.IndexOf(nodes, Player.GetCurrentNode()) >= 0)) {
            return;
        }
        dragging = true;
        // Input stays disabled for the whole hold and is enabled again in OnMouseUp.
        GameController.SetInputDisabled(true);

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        float d;

        if (floorPlane.Raycast(ray, out d)) {
            // hit − transform.position − myPos, so on the first drag frame pos − movementBuffer
            // equals myPos.
            movementBuffer = ray.GetPoint(d);

            movementBuffer -= transform.position;

            movementBuffer -= myPos;
        }

        // A new grab cancels a snap-back that is still running.
        snapBackTimer = 0;
    }

    void OnMouseUp() {
        dragging = false;
        GameController.SetInputDisabled(false);
        timeHolding = 0;

        //Spring back over the top
        if (!snapBackOnRelease) {
            Vector3 newPos = myPos;
            // Example: roundTo.x 1 and myPos.x 2.4 give 2, and the −0.4 step is reported to the
            // scalables as amount.
            if (roundTo.x > .1) {
                newPos.x = Mathf.Round(myPos.x / roundTo.x) * roundTo.x;
            }
            if (roundTo.y > .1) {
                newPos.y = Mathf.Round(myPos.y / roundTo.y) * roundTo.y;
            }
            if (roundTo.z > .1) {
                newPos.z = Mathf.Round(myPos.z / roundTo.z) * roundTo.z;
            }

            Vector3 t = newPos - myPos;
            myPos = newPos;

            ReportStep(t);

            for (byte i = 0; i < nodes.Length; i++) {
                nodes[i].RecalculateEdges(true);
            }
        } else {
            // The slide itself runs in Update, in the branch used when not dragging.
            snapBackTimer = snapBackTime;
        }

        // With snap-back on, myPos still holds the release position here, so the click test uses
        // where the mouse let go.
        if ((myPos - startLocation).sqrMagnitude < SQR_DISTANCE_FOR_DRAG) {

            RaycastHit[] hits;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // Only hits within 50 units count. The first hit, in array order, whose ClickDetector
            // belongs to one of this object's nodes is activated.
            hits = Physics.RaycastAll(ray, 50f);

            for (byte i = 0; i < hits.Length; i++) {
                ClickDetector component = hits[i].collider.transform.GetComponent<ClickDetector>();
                if (component && (System.Array.IndexOf<Node>(nodes, component.GetNode()) >= 0)) {
                    component.Activate();
                    break;
                }
            }
        } else {
            SoundManager.PlaySound(releaseSound);
        }

        if (duringSource) {
            // Stops looping so that Update can return the source once it ends.
            duringSource.loop = false;
        }

        //DO NOT ADD CODE AFTER SPRING BACK THAT DOESN'T CHECK FOR IT BEING A CLICK (DRAWERS AND TRYING TO CLICK)
    }



    /// <summary>
    /// Trigger and Untrigger both flip the flag, so a Trigger then Untrigger pair restores the
    /// original state.
    /// </summary>
    private void ToggleDraggable () {
        isDraggable = !isDraggable;
    }



    void Triggerable.Trigger(GameObject triggeredBy) {
        ToggleDraggable();
    }

    void Triggerable.Untrigger(GameObject triggeredBy) {
        ToggleDraggable();
    }
}
