/*
 * Moves a block one grid node at a time as the mouse drags it across a horizontal plane, and tilts
 * it toward occupied neighbour nodes it is pushed against. The drag starts in OnMouseDown, which
 * records where on the block it was grabbed. Update then re-solves the target node every frame and
 * moves occupancy and triggers from node to node. OnMouseUp either ends the drag with a release
 * sound or treats a short, small press as a click on one of the block's own nodes. Update also
 * undoes the drag's triggers and colour changes on the next frame after release.
 */
using System.Collections.Generic;
using UnityEngine;

public class Draggable : Shaker, Triggerable {
    public bool canMoveWithPlayer = true, isDraggable = true, leanOnOccupiedNodes = true;
    public List<Node> allowedNodes;
    public GameObject[] triggerOnDrag;
    public string grabSound, duringSound, releaseSound;

    private GameObject objectToMove;
    private Node myNode, prevNode;
    private List<Node> nodes;
    private Plane floorPlane;
    private bool dragging, wasDragging;
    private Vector3 startLocation;
    private float timeHolding;
    private Vector3 diff, movementBuffer;
    private Node tempNode;
    private List<Triggerable> triggerables;
    /// <summary>
    /// A press counts as a drag only if it was held for at least 0.075 seconds and the block ended
    /// at least 0.05 units from where it started (0.05 squared is 0.0025).
    /// </summary>
    private static float SQR_DISTANCE_FOR_DRAG = .0025f, TIME_BEFORE_DRAG_NOTICE = .075f;
    private static byte BLEND_WEIGHT_PER_FRAME = 7, MAX_LEAN_ANGLE = 12;
    private static float ANGLE_LEAN_PER_SPACE = 5f, ANGLES_PER_SECOND = 180f;
    private bool shouldBeLeaning = false;
    public float shakeTimer = .5f, shakeRadius = .1f,
        duringShakeRadius = .02f;
    private static byte TIME_FOR_WOBBLE = 10, WOBBLE_INTERVAL = 3, WOBBLE_AMOUNT = 5;
    private AudioSource duringSource;
    private ColorChanger[] colorChangers;

	private void Awake() {
        Debug.LogError("Old Draggable: DEPRECATED! " + gameObject);
		// The first child is the part that moves and tilts, and its child Nodes are the cells the
		// block carries with it.
		objectToMove = transform.GetChild(0).gameObject;
        nodes = new List<Node>(objectToMove.transform.GetComponentsInChildren<Node>(true));

        myPos = objectToMove.transform.localPosition;
        // The drag plane faces up and passes through the block's current offset, so mouse rays are
        // cast at the block's own height.
        floorPlane = new Plane(Vector3.up, transform.position + myPos);
    }

    private void Start() {
        // The block claims the node under it and triggers it, so that node reads as occupied
        // before any drag begins.
        myNode = Node.GetNodeAt(objectToMove.transform.position);
        if(myNode) {
            myNode.RecalculateEdges(false);
            myNode.SetOccupiedBy(gameObject);
            ((Triggerable)myNode).Trigger(gameObject);
        }

        triggerables = new List<Triggerable>(triggerOnDrag.Length);
        for(byte i = 0; i < triggerOnDrag.Length; i++) {
            triggerables.Add(triggerOnDrag[i].GetComponent<Triggerable>());
        }

        colorChangers = GetComponentsInChildren<ColorChanger>();
    }

    private void Update() {
        if(!myNode) {
            myNode = Node.GetNodeAt(objectToMove.transform.position);
        }

        shouldBeLeaning = false;

        if(isDraggable && dragging && myNode) {
            timeHolding += Time.deltaTime;
            // This block runs only on the first frame of a drag: linked objects and colours are
            // triggered once, and the looping during-drag sound starts.
            if(!wasDragging) {
                wasDragging = dragging;
                for(byte i = 0; i < triggerables.Count; i++) {
                    triggerables[i].Trigger(gameObject);
                }
                for(byte i = 0; i < colorChangers.Length; i++) {
                    colorChangers[i].ChangeColorForward();
                }

                SoundManager.PlaySound(grabSound);
                // A source still playing out from the last drag is handed back first.
                SoundManager.ReturnAudioSource(duringSource);
                duringSource = SoundManager.GetAudioSource(duringSound);
                if(duringSource) {
                    duringSource.loop = true;
                    duringSource.Play();
                }
            }
            // The carried nodes recompute their edges every frame while they move.
            for(byte i = 0; i < nodes.Count; i++) {
                nodes[i].RecalculateEdges(true);
            }
            Ray r = Camera.main.ScreenPointToRay(Input.mousePosition);
            if(floorPlane.Raycast(r, out float dist)) {
                // diff is how far the block should sit from its current node's centre, since
                // movementBuffer removes the grab offset so the block does not jump to the cursor.
                diff = r.GetPoint(dist) - movementBuffer - myNode.GetPosition();
                prevNode = myNode;
                bool horizontal = false, vertical = false;
                Node leaningOn = null;
                // The axis with the larger offset is tested first, and the second test uses the
                // node the first one may already have moved to.
                if(Mathf.Abs(diff.x) > Mathf.Abs(diff.z)) {
                    tempNode = Node.GetNodeAt(myNode.GetPosition() + Vector3.right * Mathf.Sign(diff.x));
                    if(NodeIsAllowed(tempNode)) {
                        horizontal = true;
                        // Past half a cell the block steps to the neighbour and diff is rebased
                        // onto it: with diff.x at 0.7 the block moves one node right and diff.x
                        // becomes -0.3.
                        if(Mathf.Abs(diff.x) > .5f) {
                            myNode = tempNode;
                            diff.x -= Mathf.Sign(diff.x);
                        }
                    } else if(tempNode && tempNode.GetOccupiedBy() && tempNode.GetOccupiedBy() != gameObject) {
                        leaningOn = tempNode;
                    }

                    tempNode = Node.GetNodeAt(myNode.GetPosition() + Vector3.forward * Mathf.Sign(diff.z));
                    if(NodeIsAllowed(tempNode)) {
                        leaningOn = null;
                        vertical = true;
                        if(Mathf.Abs(diff.z) > .5f) {
                            myNode = tempNode;
                            diff.z -= Mathf.Sign(diff.z);
                        }
                    } else if(!leaningOn && tempNode && tempNode.GetOccupiedBy() && tempNode.GetOccupiedBy() != gameObject) {
                        leaningOn = tempNode;
                    }
                } else {
                    tempNode = Node.GetNodeAt(myNode.GetPosition() + Vector3.forward * Mathf.Sign(diff.z));
                    if(NodeIsAllowed(tempNode)) {
                        vertical = true;
                        if(Mathf.Abs(diff.z) > .5f) {
                            myNode = tempNode;
                            diff.z -= Mathf.Sign(diff.z);
                        }
                    } else if(tempNode && tempNode.GetOccupiedBy() && tempNode.GetOccupiedBy() != gameObject) {
                        leaningOn = tempNode;
                    }

                    tempNode = Node.GetNodeAt(myNode.GetPosition() + Vector3.right * Mathf.Sign(diff.x));
                    if(NodeIsAllowed(tempNode)) {
                        leaningOn = null;
                        horizontal = true;
                        if(Mathf.Abs(diff.x) > .5f) {
                            myNode = tempNode;
                            diff.x -= Mathf.Sign(diff.x);
                        }
                    } else if(!leaningOn && tempNode && tempNode.GetOccupiedBy() && tempNode.GetOccupiedBy() != gameObject) {
                        leaningOn = tempNode;
                    }
                }
                myPos = myNode.GetPosition() - transform.position;
                // When both axes are open, only the larger offset is applied, so the block slides
                // along one axis at a time.
                if(horizontal && vertical) {
                    if(Mathf.Abs(diff.x) > Mathf.Abs(diff.z)) {
                        myPos.x += diff.x;
                    } else {
                        myPos.z += diff.z;
                    }
                } else if(horizontal) {
                    myPos.x += diff.x;
                } else if(vertical) {
                    myPos.z += diff.z;
                }

                // The old node is freed and untriggered before the new node is occupied and
                // triggered, so the block holds only one node.
                if(myNode != prevNode) {
                    prevNode.RecalculateEdges(true);
                    prevNode.SetOccupiedBy(null);
                    ((Triggerable)prevNode).Untrigger(gameObject);
                    myNode.RecalculateEdges(false);
                    myNode.SetOccupiedBy(gameObject);
                    ((Triggerable)myNode).Trigger(gameObject);
                }

                if(leaningOn && leanOnOccupiedNodes) {
                    shouldBeLeaning = true;
                    // The lean axis is the direction to the blocking node turned 90 degrees about
                    // up. Blocked at +x, the axis becomes (0,0,-1), and with diff.x at 0.4 the
                    // angle is min(5 * 0.4, 12), or 2 degrees, so the block tips toward the
                    // blocker. The Min caps only positive angles.
                    Vector3 leanVector = leaningOn.GetPosition() - myNode.GetPosition();
                    leanVector = Quaternion.AngleAxis(90, Vector3.up) * leanVector;
                    float angle = Mathf.Min(
                        ANGLE_LEAN_PER_SPACE * (-diff.x * leanVector.z + diff.z * leanVector.x),
                        MAX_LEAN_ANGLE
                    );
                    objectToMove.transform.rotation = Quaternion.AngleAxis(angle, leanVector);
                }
            }
        } else if(myNode) {
            // On the frame after release, the triggers and colour changes made when the drag began
            // are reversed.
            if(wasDragging && !dragging) {
                wasDragging = dragging;
                for(byte i = 0; i < triggerables.Count; i++) {
                    triggerables[i].Untrigger(gameObject);
                }
                for(byte i = 0; i < colorChangers.Length; i++) {
                    colorChangers[i].ChangeColorBackward();
                }
            }
            // When the block is not dragging, it snaps to its node's exact position.
            myPos = myNode.GetPosition() - transform.position;
        }
        if(!shouldBeLeaning) {
            if(objectToMove.transform.rotation.eulerAngles != Vector3.zero) {
                // Euler angles come back in the range 0 to 360 and are wrapped into -180 to 180,
                // so each axis eases back toward zero the short way. At 180 degrees per second and
                // 60 frames per second, 350 becomes -10 and then -7.
                Vector3 eulerAngles = objectToMove.transform.rotation.eulerAngles;
                while(eulerAngles.x > 180) eulerAngles.x -= 360;
                while(eulerAngles.x < -180) eulerAngles.x += 360;
                while(eulerAngles.y > 180) eulerAngles.y -= 360;
                while(eulerAngles.y < -180) eulerAngles.y += 360;
                while(eulerAngles.z > 180) eulerAngles.z -= 360;
                while(eulerAngles.z < -180) eulerAngles.z += 360;
                float angleDiff = ANGLES_PER_SECOND * Time.deltaTime;
                if(Mathf.Abs(eulerAngles.x) <= angleDiff) {
                    eulerAngles.x = 0;
                } else {
                    eulerAngles.x -= angleDiff * Mathf.Sign(eulerAngles.x);
                }
                if(Mathf.Abs(eulerAngles.y) <= angleDiff) {
                    eulerAngles.y = 0;
                } else {
                    eulerAngles.y -= angleDiff * Mathf.Sign(eulerAngles.y);
                }
                if(Mathf.Abs(eulerAngles.z) <= angleDiff) {
                    eulerAngles.z = 0;
                } else {
                    eulerAngles.z -= angleDiff * Mathf.Sign(eulerAngles.z);
                }
                objectToMove.transform.rotation = Quaternion.Euler(eulerAngles);
            }
        }
        DoUpdate(objectToMove);

        // The plane follows the block so the next frame's mouse ray meets it at the block's
        // height.
        floorPlane.SetNormalAndPosition(floorPlane.normal, transform.position + myPos);
        // The during-drag source stops looping on release and is handed back to SoundManager once
        // it has finished playing.
        if(duringSource && !duringSource.isPlaying) {
            SoundManager.ReturnAudioSource(duringSource);
            duringSource = null;
        }
    }

    private bool NodeIsAllowed(Node n) {
        // A node can be entered if it exists, is empty or already held by this block, and is
        // listed in allowedNodes. An empty allowedNodes list permits every node.
        return n && (!n.GetOccupiedBy() || n.GetOccupiedBy() == gameObject) &&
            (allowedNodes.Count == 0 || allowedNodes.Contains(n));
    }

    private bool NodeIsAllowedButOccupied(Node n) {
        return n && n.GetOccupiedBy() && n.GetOccupiedBy() != gameObject &&
            (allowedNodes.Count == 0 || allowedNodes.Contains(n));
    }

    private void OnMouseDown() {
        // Since && binds tighter than ||, the drag is refused when the block is not draggable, or
        // when canMoveWithPlayer is off and the player stands on one of the block's nodes.
        if(!isDraggable || !canMoveWithPlayer && nodes.Contains(Player.GetCurrentNode())) {
            return;
        }
        dragging = true;
        // General input is disabled for the length of the drag and re-enabled in OnMouseUp.
        GameController.SetInputDisabled(true);
        startLocation = myPos;
        Ray r = Camera.main.ScreenPointToRay(Input.mousePosition);
        if(floorPlane.Raycast(r, out float dist)) {
            // The grab offset is measured from the block's position, so a block grabbed at its
            // edge stays under the cursor at that same edge.
            movementBuffer = r.GetPoint(dist) - transform.position - myPos;
        }
    }

    private void OnMouseUp() {
        dragging = false;
        GameController.SetInputDisabled(false);
        // The block is snapped to its final node before the drag test, so the distance is measured
        // in whole node steps from the start.
        myPos = myNode.GetPosition() - transform.position;

        if(isDraggable && (timeHolding >= TIME_BEFORE_DRAG_NOTICE && Vector3.SqrMagnitude(myPos - startLocation) >= SQR_DISTANCE_FOR_DRAG)) {
            SoundManager.PlaySound(releaseSound);
        } else {
            RaycastHit[] hits;
            // A short or unmoved press is passed to the first ClickDetector, within 50 units,
            // whose node belongs to this block. Detectors on other objects are skipped.
            hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition), 50);

            for(byte i = 0; i < hits.Length; i++) {
                ClickDetector cd = hits[i].collider.transform.GetComponent<ClickDetector>();
                if(cd && nodes.Contains(cd.GetNode())) {
                    cd.Activate();
                    break;
                }
            }
        }
        if(duringSource) {
            duringSource.loop = false;
        }
        // Hold time is reset here because Update adds to it only while dragging.
        timeHolding = 0;
    }

    private void ToggleDraggable() {
        isDraggable = !isDraggable;
    }

    /// <summary>
    /// Trigger and Untrigger both flip draggability, so each call toggles it whichever one is used.
    /// </summary>
    void Triggerable.Trigger(GameObject triggeredBy) {
        ToggleDraggable();
    }

    void Triggerable.Untrigger(GameObject triggeredBy) {
        ToggleDraggable();
    }
}
