/*
 * Drags a block across a grid of nodes spaced one unit apart in the horizontal plane. The block
 * occupies one node (myNode). AttemptToMoveTo hops it into free neighbours whenever the cursor is
 * more than half a node away, releasing and claiming nodes as it goes. It returns a visual
 * position that may sit partway toward a free neighbour. After release, Update keeps the block
 * sliding with friction and then eases it onto its node. Pushing against an occupied node tilts
 * the block and can flag danger for the player. Tilt eases back to zero, and the looping sound's
 * volume follows the block's speed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RealNormalDraggable : RealDraggable, NodeOccupier {
    /// <summary>
    /// Tilt is 5 degrees per unit of offset left over against a blocker, capped at 12 degrees.
    /// </summary>
    private static float ANGLE_LEAN_PER_SPACE = 5f;
    private static byte MAX_LEAN_ANGLE = 12;
    public bool leanOnOccupiedNodes = true;

    /// <summary>
    /// Speed at which the during-sound reaches full volume.
    /// </summary>
    private const float SOUND_FULL_VOL_MOVE_AMOUNT = 0.2f;

    /// <summary>
    /// Degrees per second at which tilt eases back toward zero.
    /// </summary>
    private static float ANGLES_PER_SECOND = 90;
    public float snapBackTime = 0.2f;

    /// <summary>
    /// An empty list allows every node. Otherwise the block may enter only listed nodes, and its
    /// sounds are muted while its node is unlisted.
    /// </summary>
    public List<Node> allowedNodes;

    /// <summary>
    /// Share of velocity lost per second while sliding. MIN_VELOCITY_SQR is both the stop threshold
    /// and, through its square root, the settling speed.
    /// </summary>
    private static float FRICTION = 6;
    private static float MIN_VELOCITY_SQR = 1;

    /// <summary>
    /// Gap between the cursor's point on the drag plane and the block, taken when the drag starts
    /// so the block doesn't jump to the cursor.
    /// </summary>
    private Vector3 movementBuffer;

    private Node myNode;
    private float snapBackTimer;
    private Vector3 relativeTargetPosition;
    /// <summary>
    /// Set when this block put the player in danger, so that this block clears it.
    /// </summary>
    private bool playerInDanger;

    private Vector3 velocity;

    private bool sliding;
    /// <summary>
    /// sliding means the block is still coasting; settling means it has not yet come to rest on its
    /// node.
    /// </summary>
    private bool settling;

    public bool disappearOnNodeRemove = true;
    public bool resetNodeOnRemove = true;

    void Awake() {
        base.Awake();
        // The drag plane is horizontal at the block's height and is used for every cursor raycast.
        dragPlane = new Plane(Vector3.up, transform.position + myPos);
    }

    void Start() {
        base.Start();
        // Claims the node under the block. This sets occupancy, updates edges and triggers the
        // node.
        myNode = Node.GetNodeAt(objectToMove.transform.position);
        if (myNode) {
            myNode.RecalculateEdges(false);
            myNode.SetOccupiedBy(gameObject);
            ((Triggerable) myNode).Trigger(gameObject);
        }
    }

    void Update() {
        // Sounds are muted without a node, or when allowedNodes is non-empty and does not contain
        // the current node.
        preventSounds = myNode == null;
        if (myNode != null) {
            preventSounds = allowedNodes.Count > 0;
            for (byte i = 0; i < allowedNodes.Count; i++) {
                if (allowedNodes[i] == myNode) {
                    preventSounds = false;
                    break;
                }
            }
        }

        // Keeps trying each frame to claim a node, for instance after NodeRemoved has cleared
        // myNode.
        if (!myNode) {
            myNode = Node.GetNodeAt(objectToMove.transform.position);
            if (myNode) {
                myNode.RecalculateEdges(false);
                myNode.SetOccupiedBy(gameObject);
                ((Triggerable) myNode).Trigger(gameObject);
            }
        }

        bool heldForDrag = isDraggable && clickHolding && (canMoveWithPlayer || !nodes.Contains(Player.GetCurrentNode()));
        if (heldForDrag) {
            if (dragging) {
                sliding = true;
                // Moves only while the current node is still allowed. A null node fails this
                // check.
                if (NodeIsAllowed(myNode)) {

                    Ray ray = Camera.main.ScreenPointToRay(Util.GetMousePosition());
                    float dist;
                    if (dragPlane.Raycast(ray, out dist)) {
                        Vector3 targetPos = AttemptToMoveTo(ray.GetPoint(dist));
                        // Velocity comes from the actual movement this frame, so a blocked
                        // direction contributes nothing to the slide after release.
                        velocity = (targetPos - myPos) / Time.deltaTime;
                        myPos = targetPos;

                        // Work out if block is "riding" on its duringSource based on velocity
                        if (duringSource) {
                            // Maps speed/0.2, capped at 1, onto MIN_DURING_VOLUME to 1 of
                            // maxDuringVolume. The volume then moves toward that value by at most
                            // MAX_VOL_CHANGE_PER_SEC per second.
                            float wantedVol = maxDuringVolume * (MIN_DURING_VOLUME + (Mathf.Min(1, Mathf.Abs(Vector3.Magnitude(velocity) / SOUND_FULL_VOL_MOVE_AMOUNT)) * (1 - MIN_DURING_VOLUME)));
                            if (Mathf.Abs(wantedVol - duringSource.volume) < MAX_VOL_CHANGE_PER_SEC * Time.deltaTime) {
                                duringSource.volume = wantedVol;
                            } else {
                                duringSource.volume += MAX_VOL_CHANGE_PER_SEC * Time.deltaTime * Mathf.Sign(wantedVol - duringSource.volume);
                            }
                        }
                    }
                }
            } else if ((Util.GetMousePosition() - clickStartLocation).sqrMagnitude > SQR_CLICK_DISTANCE) {
                StartDrag();
            }
        } else if (settling && myNode) {
            // Determines if box is still sliding along or more just "resting" at its spot and sliding to compensate
            if (sliding) {
                // Calculate new velocity

                if (Mathf.Abs(velocity.x) > FRICTION * Time.deltaTime) {
                    // Removes FRICTION*dt of each horizontal component. At 60 fps that is 10% per
                    // frame, and a component below 0.1 is zeroed.
                    velocity.x -= FRICTION * velocity.x * Time.deltaTime;
                } else {
                    velocity.x = 0;
                }
                if (Mathf.Abs(velocity.z) > FRICTION * Time.deltaTime) {
                    velocity.z -= FRICTION * velocity.z * Time.deltaTime;
                } else {
                    velocity.z = 0;
                }

                // Determine of block actually has any velocity (else stop active sliding process)
                if (velocity.sqrMagnitude < MIN_VELOCITY_SQR * Time.deltaTime) {
                    sliding = false;
                    settling = true;
                }

                // Slide block and try to move to to next position desired
                if (sliding) {
                    // Converts back to a world point and adds movementBuffer, because
                    // AttemptToMoveTo subtracts it.
                    Vector3 newPos = AttemptToMoveTo(myPos + transform.position + movementBuffer + velocity * Time.deltaTime);
                    velocity = (newPos - myPos) / Time.deltaTime;
                    myPos = newPos;
                }

                // Work out if block is "riding" on its duringSource based on velocity
                if (duringSource) {
                    float wantedVol = maxDuringVolume * (MIN_DURING_VOLUME + (Mathf.Min(1, Mathf.Abs(Vector3.Magnitude(velocity) / SOUND_FULL_VOL_MOVE_AMOUNT)) * (1 - MIN_DURING_VOLUME)));
                    if (Mathf.Abs(wantedVol - duringSource.volume) < MAX_VOL_CHANGE_PER_SEC * Time.deltaTime) {
                        duringSource.volume = wantedVol;
                    } else {
                        duringSource.volume += MAX_VOL_CHANGE_PER_SEC * Time.deltaTime * Mathf.Sign(wantedVol - duringSource.volume);
                    }
                }
            } else if (duringSource) {
                duringSource.volume = 0;
            }

            if (!sliding) {
                // Once the slide ends, the block moves straight toward its node at
                // sqrt(MIN_VELOCITY_SQR), which is 1 unit per second. It lands exactly on the node
                // when the next step would overshoot, and that ends settling.
                Vector3 offset = transform.position + myPos - myNode.GetPosition();
                Vector3 adjustVelocity = Vector3.Normalize(offset) * Mathf.Sqrt(MIN_VELOCITY_SQR) * Time.deltaTime;
                if (adjustVelocity.sqrMagnitude > offset.sqrMagnitude) {
                    myPos = myNode.GetPosition() - transform.position;
                    settling = false;
                } else {
                    myPos -= adjustVelocity;
                }
            }
        } else {
            // When neither held nor settling, the block sits exactly on its node, if it has one.
            if (myNode) {
                // When neither held nor settling, the block sits exactly on its node.
                myPos = myNode.GetPosition() - transform.position;
            }
            if (duringSource) {
                duringSource.volume = 0;
            }
        }

        // Settle block rotation back to (0, 0, 0)
        if (!heldForDrag && objectToMove.transform.rotation.eulerAngles != Vector3.zero) {
            Vector3 angles = objectToMove.transform.rotation.eulerAngles;
            while (angles.x > 180) {
                angles.x -= 360;
            }
            while (angles.x < -180) {
                angles.x += 360;
            }
            while (angles.y > 180) {
                angles.y -= 360;
            }
            while (angles.y < -180) {
                angles.y += 360;
            }
            while (angles.z > 180) {
                angles.z -= 360;
            }
            while (angles.z < -180) {
                angles.z += 360;
            }

            float change = ANGLES_PER_SECOND * Time.deltaTime;
            if (Mathf.Abs(angles.x) <= change) {
                angles.x = 0;
            } else {
                angles.x -= change * Mathf.Sign(angles.x);
            }
            if (Mathf.Abs(angles.y) <= change) {
                angles.y = 0;
            } else {
                angles.y -= change * Mathf.Sign(angles.y);
            }
            if (Mathf.Abs(angles.z) <= change) {
                angles.z = 0;
            } else {
                angles.z -= change * Mathf.Sign(angles.z);
            }

            objectToMove.transform.rotation = Quaternion.Euler(angles);
        }

        // Always snaps back to node y rotation (eg portal wall)
        if (myNode) {
            // Runs even while dragging, so the block always takes its node's yaw and height.
            Vector3 rotation = objectToMove.transform.rotation.eulerAngles;
            rotation.y = myNode.gameObject.transform.rotation.eulerAngles.y;
            objectToMove.transform.rotation = Quaternion.Euler(rotation);

            myPos.y = myNode.GetPosition().y - transform.position.y;
        }
        base.Update();
    }

    /// <summary>
    /// Hops the block one node at a time along the larger of the x and z offsets until less than
    /// half a node remains or a move is blocked. When the main axis is blocked, it tries the other
    /// axis once. Example: an offset of (1.7, 0, 0.3) with free nodes hops x twice and leaves
    /// (-0.3, 0, 0.3). It returns a position relative to this transform.
    /// </summary>
    private Vector3 AttemptToMoveTo(Vector3 pos) {
        Vector3 offset = pos - myNode.GetPosition() - movementBuffer;
        Node currBlocker = null;

        while (true) {
            currBlocker = null;

            if (Mathf.Abs(offset.x) > 0.5f && Mathf.Abs(offset.x) >= Mathf.Abs(offset.z)) {
                // Moving on the x
                Node n = Node.GetNodeAt(myNode.GetPosition() + Vector3.right * Mathf.Sign(offset.x));
                if (NodeIsAllowed(n)) {
                    // Move on x
                    ((Triggerable) myNode).Untrigger(gameObject);
                    myNode.RecalculateEdges(true);
                    myNode.SetOccupiedBy(null);
                    offset -= Vector3.right * Mathf.Sign(offset.x);
                    myNode = n;
                    ((Triggerable)myNode).Trigger(gameObject);
                    myNode.RecalculateEdges(false);
                    myNode.SetOccupiedBy(gameObject);
                } else {
                    // Records the blocker for the tilt. The next loop pass resets it, so only a
                    // blocker from the final pass remains.
                    currBlocker = n;

                    // Don't try to move on z if x was tried but not allowed
                    if (Mathf.Abs(offset.z) >= 0.5f) {
                        n = Node.GetNodeAt(myNode.GetPosition() + Vector3.forward * Mathf.Sign(offset.z));
                        if (NodeIsAllowed(n)) {
                            // Move on z
                            ((Triggerable)myNode).Untrigger(gameObject);
                            myNode.RecalculateEdges(true);
                            myNode.SetOccupiedBy(null);
                            offset -= Vector3.forward * Mathf.Sign(offset.z);
                            myNode = n;
                            ((Triggerable)myNode).Trigger(gameObject);
                            myNode.RecalculateEdges(false);
                            myNode.SetOccupiedBy(gameObject);
                        } else {
                            break;
                        }
                    } else {
                        break;
                    }
                }
            } else if (Mathf.Abs(offset.z) > 0.5f) {
                // Moving on the z
                Node n = Node.GetNodeAt(myNode.GetPosition() + Vector3.forward * Mathf.Sign(offset.z));
                if (NodeIsAllowed(n)) {
                    // Move on z
                    ((Triggerable)myNode).Untrigger(gameObject);
                    myNode.RecalculateEdges(true);
                    myNode.SetOccupiedBy(null);
                    offset -= Vector3.forward * Mathf.Sign(offset.z);
                    myNode = n;
                    ((Triggerable)myNode).Trigger(gameObject);
                    myNode.RecalculateEdges(false);
                    myNode.SetOccupiedBy(gameObject);
                } else {
                    currBlocker = n;

                    // Don't try to move on x if z was tried but not allowed
                    if (Mathf.Abs(offset.x) >= 0.5f) {
                        n = Node.GetNodeAt(myNode.GetPosition() + Vector3.right * Mathf.Sign(offset.x));
                        if (NodeIsAllowed(n)) {
                            // Move on x
                            ((Triggerable)myNode).Untrigger(gameObject);
                            myNode.RecalculateEdges(true);
                            myNode.SetOccupiedBy(null);
                            offset -= Vector3.right * Mathf.Sign(offset.x);
                            myNode = n;
                            ((Triggerable)myNode).Trigger(gameObject);
                            myNode.RecalculateEdges(false);
                            myNode.SetOccupiedBy(gameObject);
                        } else {
                            break;
                        }
                    } else {
                        break;
                    }
                }
            } else {
                break;
            }
        }

        // Tilts only when the blocking node is allowed but held by something else. Example: a
        // leftover of 2 gives 10 degrees, and a leftover of 3 is capped at 12.
        if (currBlocker && leanOnOccupiedNodes && NodeIsAllowedButOccupied(currBlocker)) {
            // Hit a blocker, tip the box as it is pushed
            float rotAmount;
            if (Mathf.Abs(offset.x) > Mathf.Abs(offset.z)) {
                rotAmount = Mathf.Min(ANGLE_LEAN_PER_SPACE * Mathf.Abs(offset.x), MAX_LEAN_ANGLE);
            } else {
                rotAmount = Mathf.Min(ANGLE_LEAN_PER_SPACE * Mathf.Abs(offset.z), MAX_LEAN_ANGLE);
            }

            // Turns the direction to the blocker 90 degrees about the vertical to get the tilt
            // axis, so the block tips toward the blocker.
            Vector3 rotDir = Quaternion.AngleAxis(90, Vector3.up) * (currBlocker.GetPosition() - myNode.GetPosition());
            objectToMove.transform.rotation = Quaternion.AngleAxis(rotAmount, rotDir);

            // Danger for player
            if (currBlocker.GetOccupiedBy() == Player.GetPlayer().gameObject) {
                Player.LookAt(myNode.GetPosition());
                playerInDanger = true;
                Player.SetDanger(true);
            }
        } else {
            // Without a lean, the tilt is cleared and any danger this block set is lifted.
            objectToMove.transform.rotation = Quaternion.identity;
            if (playerInDanger) {
                playerInDanger = false;
                Player.SetDanger(false);
            }
        }

        // A leftover under half a node is kept only if the neighbour in that direction is allowed,
        // so the block leans into free space and nowhere else. A leftover of half a node or more,
        // left only when blocked, is dropped.
        if (Mathf.Abs(offset.x) < 0.5f) {
            Node n = Node.GetNodeAt(myNode.GetPosition() + Vector3.right * Mathf.Sign(offset.x));
            if (!NodeIsAllowed(n)) {
                offset.x = 0;
            }
        } else {
            offset.x = 0;
        }

        if (Mathf.Abs(offset.z) < 0.5f) {
            Node n = Node.GetNodeAt(myNode.GetPosition() + Vector3.forward * Mathf.Sign(offset.z));
            if (!NodeIsAllowed(n)) {
                offset.z = 0;
            }
        } else {
            offset.z = 0;
        }

        return myNode.GetPosition() + offset - transform.position;
    }

    private bool NodeIsAllowed(Node n) {
        // A node qualifies if it exists, is empty or held by this block, and is in allowedNodes
        // when that list is non-empty.
        return n && (!n.GetOccupiedBy() || n.GetOccupiedBy() == gameObject) && (allowedNodes.Count == 0 || allowedNodes.Contains(n));
    }

    private bool NodeIsAllowedButOccupied(Node n) {
        return n && n.GetOccupiedBy() && n.GetOccupiedBy() != gameObject && (allowedNodes.Count == 0 || allowedNodes.Contains(n));
    }

    void OnMouseDown() {
        if (isDraggable) {
            StartClick();
        }
    }

    void OnMouseUp() {
        if (dragging) {
            EndDrag();
        } else {
            EndClick();
        }
    }

    /// <summary>
    /// Ends a drag or click that is in progress, so the block is not left held while disabled.
    /// </summary>
    void OnDisable() {
        if (dragging) {
            EndDrag();
        } else if (clickHolding) {
            EndClick();
        }
    }

    /// <summary>
    /// Hides the base StartDrag. It records the grab gap, and sets settling so the block coasts
    /// after release.
    /// </summary>
    new void StartDrag() {
        base.StartDrag();

        Ray ray = Camera.main.ScreenPointToRay(Util.GetMousePosition());
        float dist;
        if (dragPlane.Raycast(ray, out dist)) {
            movementBuffer = ray.GetPoint(dist) - transform.position - myPos;
        }

        settling = true;
    }
    
    protected override void EndDrag() {
        base.EndDrag();
        if (myNode) {
            relativeTargetPosition = transform.position + myPos - myNode.GetPosition();
        }

        snapBackTimer = snapBackTime;

        // Clears any danger this block set during the drag.
        if (playerInDanger) {
            playerInDanger = false;
            Player.SetDanger(false);
        }
    }

    /// <summary>
    /// Either hides the block, or frees its node and, with resetNodeOnRemove, forgets it so Update
    /// claims a node again.
    /// </summary>
    public NodeOccupier NodeRemoved() {
        if (disappearOnNodeRemove) {
            gameObject.SetActive(false);
        } else {
            myNode.SetOccupiedBy(null);
            if (resetNodeOnRemove) {
                myNode = null;
            }
        }

        return this;
    }

    /// <summary>
    /// Shows the block again only when NodeRemoved hid it.
    /// </summary>
    public void NodeAdded() {
        if (disappearOnNodeRemove) {
            gameObject.SetActive(true);
        }
    }

    public Node GetNode() {
        return myNode;
    }

    /// <summary>
    /// Terrain changes have no effect on this block.
    /// </summary>
    public void ChangeTerrain(string oldTerrain, string newTerrain) {
    }
}
