/*
 * Moves a character across the node grid one neighbour at a time. Its position is kept as an
 * offset from the node it currently owns, so it rides along when that node moves or rotates. Each
 * frame, Update picks a target through GetNextNode and spends the frame's distance along segments.
 * It hands occupancy to the target once past the halfway point, calls Trigger and Untrigger on the
 * nodes it enters and leaves, then turns the model to face its heading. NodeRemoved rebinds the
 * walker to a neighbouring node or hides it, and NodeAdded shows a hidden walker again.
 */
using System.Collections.Generic;
using UnityEngine;

public class Walker : MonoBehaviour, NodeOccupier {
    private const byte NUMBER_OF_DIRECTIONS = 4; // 360 / 90.
    /// <summary>
    /// Squared form of 0.25 units, compared with the squared offset so no square root is needed.
    /// </summary>
    private const float STUMBLE_DISTANCE_SQR = 0.0625f; // 0.25f ^ 2.
    private const string STUMBLE_BACK_ANIM_NAME = "triggerStumbleBack";
    private const string STUMBLE_FORWARD_ANIM_NAME = "triggerJumpForward";

    /// <summary>
    /// An empty allowedNodes list permits every node and an empty disallowedNodes list forbids
    /// none. Both lists are read by NodeIsAllowed and NodeIsAllowedButOccupied.
    /// </summary>
    public List<Node> allowedNodes, disallowedNodes;

    /// <summary>
    /// Grid heading with y standing for world z. GetNextNode rewrites it as the walker turns, so it
    /// holds the last direction tried.
    /// </summary>
    public Vector2 direction = new Vector2(1, 0);
    public float speed = DEFAULT_SPEED;
    public float buttonPauseTime = DEFAULT_BUTTON_PAUSE_TIME;
    /// <summary>
    /// Sets the order of tries in GetNextNode: forward, right, left, back when true, and forward,
    /// left, right, back when false.
    /// </summary>
    public bool turnsRight = true;
    private static float DEFAULT_SPEED = 2f;
    private static float DEFAULT_BUTTON_PAUSE_TIME = 0.5f;
    private static float ANIMATION_WALK_SPEED = 1f;
    private static int DEGREES_PER_SECOND = 540;
    private static string ANIMATION_SPEED_PARAM = "WalkSpeed";

    public byte layer; // Which portal it appears in.
    public GameObject[] ghostBlockers; // Appear in ghost layers to walk where player can't.
    public Renderer[] ghostBlockingRends;
    public WssLight[] ghostWssLights;

    public bool disappearWithNode; // Disappear when its current node gets removed (instead of falling onto it).

    /// <summary>
    /// currentNode is the node it occupies. currentNode == previousNode means it is in the first
    /// half of a segment, and currentNode == targetNode means it is finishing one.
    /// </summary>
    private Node currentNode, previousNode, targetNode;
    /// <summary>
    /// Yaw in degrees to turn toward while blocked, set by GetNextNode in [0, 360). -1 means none.
    /// </summary>
    private float targetRotation = -1f;
    private float buttonPauseTimer;
    /// <summary>
    /// Set once Trigger has been called on currentNode, so a node is triggered once per visit.
    /// </summary>
    private bool currentNodeTriggered;
    /// <summary>
    /// Offset of the walker from currentNode's position. It is rotated with the node each frame and
    /// re-expressed against the new node at every handover.
    /// </summary>
    private Vector3 relativePositionFromCurrentNode;
    private Animator animationController;
    /// <summary>
    /// Node yaw seen last frame, used to measure how far the node has turned since.
    /// </summary>
    private float currentNodePreviousYRot;
    /// <summary>
    /// Whether currentNode was connected to previousNode last frame. A change from true to false
    /// sets off the forward stumble.
    /// </summary>
    private bool previousWasConnectedToCurrent;
    private bool stumbling;

    void Awake() {
        animationController = GetComponentInChildren<Animator>();
        animationController.SetFloat(ANIMATION_SPEED_PARAM, ANIMATION_WALK_SPEED);
    }

    void Start()
    {
        currentNode = Node.GetNodeAt(transform.position, layer);
        currentNode.SetOccupiedBy(gameObject);
        previousNode = currentNode;
        currentNodePreviousYRot = currentNode.transform.eulerAngles.y;
        animationController.SetBool(TerrainManager.GetAnimatorParameter(currentNode.terrain), true);
    }

    void OnEnable() {
        animationController.SetFloat(ANIMATION_SPEED_PARAM, ANIMATION_WALK_SPEED);
    }
	
	void Update() {
        // While paused on a button the walker stays put, but it still follows the node if that
        // node moves.
        if (buttonPauseTimer > 0) {
            buttonPauseTimer -= Time.deltaTime;
            transform.position = currentNode.GetPosition() + relativePositionFromCurrentNode;
            return;
        }

        // NodeRemoved clears currentNode when the walker was between two other nodes. The node is
        // then found again from the world position, in the walker's own layer.
        if (!currentNode) {
            currentNode = Node.GetNodeAt(transform.position, layer);
            if (!currentNode) {
                Debug.LogError("Walker " + gameObject + " doesn't have a current node!");
                return;
            }
        }

        // With no target the animator speed drops to 0, so the walker idles.
        if (!targetNode) {
            targetNode = GetNextNode(currentNode);
            if (!targetNode) {
                animationController.SetFloat(ANIMATION_SPEED_PARAM, 0f);
            } else {
                previousNode = currentNode;
                animationController.SetFloat(ANIMATION_SPEED_PARAM, ANIMATION_WALK_SPEED);
            }
        }

        // Just been removed. Try to get back onto the current node.
        if (currentNode != targetNode) {
            // Current and target came apart. If the walker is more than 0.25 units off its node
            // centre it plays the stumble-back animation. If the route no longer leads to the
            // target, it walks back to its own node's centre.
            if (!currentNode.IsConnectedTo(targetNode) &&
                    Vector3.SqrMagnitude(relativePositionFromCurrentNode) > STUMBLE_DISTANCE_SQR) {
                animationController.SetTrigger(STUMBLE_BACK_ANIM_NAME);
                stumbling = true;
            }

            if (GetNextNode(currentNode) != targetNode) {
                targetNode = currentNode;
            }
        }

        // The node it came from lost its link to currentNode since last frame while the walker is
        // still over 0.25 units from the centre, so it lurches forward onto currentNode.
        bool currentConnectedToPrevious = (previousNode && currentNode.IsConnectedTo(previousNode));
        if (!currentConnectedToPrevious && previousWasConnectedToCurrent && currentNode != previousNode &&
                Vector3.SqrMagnitude(relativePositionFromCurrentNode) > STUMBLE_DISTANCE_SQR) {
            animationController.SetTrigger(STUMBLE_FORWARD_ANIM_NAME);
            stumbling = true;
        }
        previousWasConnectedToCurrent = currentConnectedToPrevious;

        // Blocked while still in the first half of the segment: retarget to currentNode so the
        // walker returns to its centre.
        if (targetNode) {
            // If we're turning to face down the same tile we came from but now can't, turn around!
            if (currentNode == previousNode && targetNode != currentNode
                    && !Node.CanMoveTo(targetNode, currentNode, gameObject)) {
                targetNode = currentNode;
                relativePositionFromCurrentNode = currentNode.GetPosition() + relativePositionFromCurrentNode - targetNode.GetPosition();
            }

            // Distance for this frame shrinks with terrain cost. For example, speed 2, a 0.02 s
            // frame and cost 2 give 0.02 units.
            float remainingDistance = speed * Time.deltaTime / TerrainManager.GetTerrainCost(currentNode.terrain);
            float distance = Vector3.Magnitude(targetNode.GetPosition() - currentNode.GetPosition() - relativePositionFromCurrentNode);
            bool ghostTriggered = false;

            // Each pass reaches the target exactly, so a large step can cross several nodes in one
            // frame. The loop ends when the budget is smaller than the next segment or no next
            // node exists.
            while (remainingDistance >= distance && remainingDistance > 0) {
                remainingDistance -= distance;
                relativePositionFromCurrentNode = Vector3.zero;
                stumbling = false;

                // Read before the walker enters the node, so a button that can trigger now makes
                // it pause after arriving.
                bool buttonAhead = (targetNode.trigger && targetNode.trigger.CanTrigger());
                if (currentNode != targetNode) {
                    currentNode.SetOccupiedBy(null);
                    targetNode.SetOccupiedBy(gameObject);
                    // Layer 0 walkers release the node they leave every time. Ghost-layer walkers
                    // do so only when IsInShadow holds for their position, and that result is
                    // reused for the trigger test below.
                    if (layer == 0) {
                        ((Triggerable)currentNode).Untrigger(gameObject);
                    } else {
                        ghostTriggered = PortalMonolith.IsInShadow(gameObject.transform.position,
                            ghostWssLights, ghostBlockingRends, true, 0.5f, 0.5f);
                        if (ghostTriggered) {
                            ((Triggerable)currentNode).Untrigger(gameObject);
                        }
                    }
                    currentNode = targetNode;
                    currentNodeTriggered = false;
                    currentNodePreviousYRot = targetNode.transform.rotation.eulerAngles.y;
                }

                if (!currentNodeTriggered && (layer == 0 || ghostTriggered
                    || PortalMonolith.IsInShadow(gameObject.transform.position,
                             ghostWssLights, ghostBlockingRends,
                              true, 0.5f, 0.5f))) {
                    ((Triggerable)currentNode).Trigger(gameObject);
                    currentNodeTriggered = true;
                }

                targetNode = GetNextNode(currentNode);
                // Landing on a triggerable button drops the next target and starts the pause
                // timer, so the route is chosen again only after the wait.
                if (buttonAhead) {
                    buttonPauseTimer = buttonPauseTime;
                    animationController.SetFloat(ANIMATION_SPEED_PARAM, 0f);
                    targetNode = null;
                }

                if (targetNode && Node.CanMoveTo(targetNode, currentNode, gameObject)) {
                    distance = Vector3.Magnitude(targetNode.GetPosition() - currentNode.GetPosition());
                    previousNode = currentNode;
                } else {
                    // No move possible, so stop here. Marking the node triggered keeps the trigger
                    // test from running again while the walker stands.
                    targetNode = null;
                    remainingDistance = 0;
                    currentNodeTriggered = true;
                }
            }

            // Leftover budget moves the offset toward the target without reaching it.
            if (remainingDistance > 0) {
                relativePositionFromCurrentNode += Vector3.Normalize(targetNode.GetPosition() - currentNode.GetPosition() - relativePositionFromCurrentNode)
                                                    * remainingDistance;
                remainingDistance = 0;
            }

            if (targetNode && targetNode != currentNode) {
                // Go to next node if halfway along segment.
                float targetDistanceSqr = Vector3.SqrMagnitude(targetNode.GetPosition() - currentNode.GetPosition()) / 4;
                if (Vector3.SqrMagnitude(relativePositionFromCurrentNode) > targetDistanceSqr) {
                    previousNode = currentNode;

                    currentNode.SetOccupiedBy(null);
                    targetNode.SetOccupiedBy(gameObject);
                    // Layer 0 or a shadow test decides whether the node being left is untriggered,
                    // as in the loop above.
                    if (layer == 0 || ghostTriggered
                        || PortalMonolith.IsInShadow(gameObject.transform.position,
                                 ghostWssLights, ghostBlockingRends,
                                  true, 0.5f, 0.5f)) {
                        ((Triggerable)currentNode).Untrigger(gameObject);
                    }

                    relativePositionFromCurrentNode = currentNode.GetPosition() + relativePositionFromCurrentNode - targetNode.GetPosition();
                    currentNode = targetNode;
                    currentNodeTriggered = false;
                    currentNodePreviousYRot = targetNode.transform.rotation.eulerAngles.y;
                }
            }
        }

        // Rotate the offset by the node's yaw change, so the walker turns with a spinning tile
        // instead of sliding off it.
        float currentNodeRotDelta = currentNode.transform.rotation.eulerAngles.y - currentNodePreviousYRot;
        currentNodePreviousYRot = currentNode.transform.rotation.eulerAngles.y;
        relativePositionFromCurrentNode = Quaternion.AngleAxis(currentNodeRotDelta, Vector3.up) * relativePositionFromCurrentNode;
        transform.position = currentNode.GetPosition() + relativePositionFromCurrentNode;

        // Handle rotation to face the current direction.
        float targetAngle;
        // Face along the offset while leaving a node. While arriving, face against it, since the
        // offset then points back to where the walker came from. The sign flip matches Unity's
        // clockwise yaw.
        if (!stumbling && Vector3.SqrMagnitude(relativePositionFromCurrentNode) > 0) {
            Vector2 dirVec = new Vector2(relativePositionFromCurrentNode.x, relativePositionFromCurrentNode.z);
            if (currentNode == previousNode && currentNode != targetNode) {
                targetAngle = Vector2.Angle(Vector2.right, dirVec) * -Mathf.Sign(dirVec.y);
            } else {
                targetAngle = Vector2.Angle(Vector2.right, -dirVec) * Mathf.Sign(dirVec.y);
            }

            float currentAngle = transform.rotation.eulerAngles.y;
            // Shift one angle by 360 so the turn takes the short way; for example, 350 to 10
            // becomes -10 to 10.
            if (Mathf.Abs(currentAngle - targetAngle) > 180) {
                if (currentAngle > targetAngle) {
                    currentAngle -= 360;
                } else {
                    targetAngle -= 360;
                }
            }
            // Cap turning at 540 degrees per second, which is 10.8 degrees in a 0.02 s frame.
            if (Mathf.Abs(targetAngle - currentAngle) > DEGREES_PER_SECOND * Time.deltaTime) {
                targetAngle = currentAngle + DEGREES_PER_SECOND * Time.deltaTime * Mathf.Sign(targetAngle - currentAngle);
            }
            targetRotation = -1f;
        } else if (targetRotation >= 0f) {
            // Standing still with a pending targetRotation: turn toward it and clear it on
            // arrival.
            float currentAngle = transform.rotation.eulerAngles.y;
            if (Mathf.Abs(currentAngle - targetRotation) > 180) {
                if (currentAngle > targetRotation) {
                    currentAngle -= 360;
                } else {
                    currentAngle += 360;
                }
            }
            if (Mathf.Abs(targetRotation - currentAngle) > DEGREES_PER_SECOND * Time.deltaTime) {
                targetAngle = currentAngle + DEGREES_PER_SECOND * Time.deltaTime * Mathf.Sign(targetRotation - currentAngle);
            } else {
                targetAngle = targetRotation;
                targetRotation = -1f;
            }
        } else {
            // Otherwise keep facing the same way relative to the node as it rotates.
            targetAngle = transform.rotation.eulerAngles.y + currentNodeRotDelta;
        }
        transform.rotation = Quaternion.AngleAxis(targetAngle, Vector3.up);
    }

    // Modifies direction.
    private Node GetNextNode(Node fromNode) {
        // alsoOccupiedNextNode keeps the first neighbour that would be allowed but is occupied. It
        // is used only to choose which way to face when nothing is free.
        Node nextNode = null, alsoOccupiedNextNode = null;
        // For turnsRight the tries run forward, right, left, back: right, then around from right
        // gives left, then left again gives back. If all four fail, direction is left pointing
        // back.
        for (byte i = 0; !nextNode && i < NUMBER_OF_DIRECTIONS; i++) {
            nextNode = fromNode.GetNeighborInDirection(direction);
            if (!nextNode || !NodeIsAllowed(nextNode)) {
                if (!alsoOccupiedNextNode && NodeIsAllowedButOccupied(nextNode)) {
                    alsoOccupiedNextNode = nextNode;
                }
                nextNode = null;
                switch (i) {
                    case 0:
                        direction = turnsRight ? TurnRight(direction) : TurnLeft(direction);
                        break;
                    case 1:
                        direction = TurnAround(direction);
                        break;
                    case 2:
                        direction = turnsRight ? TurnLeft(direction) : TurnRight(direction);
                        break;
                }
            }
        }

        // With no occupied neighbour to face, face the node it came from.
        if (!alsoOccupiedNextNode && previousNode) {
            alsoOccupiedNextNode = previousNode;
        }
        if (!nextNode && alsoOccupiedNextNode) {
            // Try not to walk straight into a wall
            Vector3 pos = alsoOccupiedNextNode.GetPosition();
            float newAngle = Vector2.Angle(new Vector2(1, 0),
                    new Vector2(pos.x - transform.position.x, pos.z - transform.position.z));
            // Signed yaw toward that node, wrapped into [0, 360) for the turn in Update.
            targetRotation = newAngle * Mathf.Sign(transform.position.z - pos.z);
            while (targetRotation < 0) {
                targetRotation += 360;
            }
        }
        return nextNode;
    }

    private bool NodeIsAllowed(Node n) {
        // Empty lists put no limit on nodes, and the move must also pass Node.CanMoveTo from
        // currentNode.
        return (allowedNodes.Count == 0 || allowedNodes.Contains(n)) && (disallowedNodes.Count == 0 || !disallowedNodes.Contains(n))
            && Node.CanMoveTo(n, currentNode, gameObject);
    }

    /// <summary>
    /// Same list rules, paired with Node.CanMoveToButOccupied instead of Node.CanMoveTo.
    /// </summary>
    private bool NodeIsAllowedButOccupied(Node n) {
        return (allowedNodes.Count == 0 || allowedNodes.Contains(n)) && (disallowedNodes.Count == 0 || !disallowedNodes.Contains(n))
            && Node.CanMoveToButOccupied(n, currentNode);
    }

    /// <summary>
    /// Returns this only when the walker hides with its node. Otherwise it rebinds the walker and
    /// returns null.
    /// </summary>
    public NodeOccupier NodeRemoved() {
        if (disappearWithNode) {
            gameObject.SetActive(false);
            return this;
        } else {
            // In the first half of a segment: hand over to the target now, keeping the world
            // position by re-expressing the offset against it.
            if (currentNode == previousNode && targetNode) {
                currentNode.SetOccupiedBy(null);
                targetNode.SetOccupiedBy(gameObject);
                ((Triggerable)currentNode).Untrigger(gameObject);

                relativePositionFromCurrentNode = currentNode.GetPosition() + relativePositionFromCurrentNode - targetNode.GetPosition();
                currentNode = targetNode;
                currentNodeTriggered = false;
                currentNodePreviousYRot = currentNode.transform.rotation.eulerAngles.y;
            } else if (currentNode == targetNode) {
                previousNode.SetOccupiedBy(gameObject);
                targetNode = previousNode;

                relativePositionFromCurrentNode = currentNode.GetPosition() + relativePositionFromCurrentNode - targetNode.GetPosition();
                currentNode = targetNode;
                currentNodeTriggered = false;
                currentNodePreviousYRot = currentNode.transform.rotation.eulerAngles.y;
            } else {
                // Between nodes that are neither case, or standing with no target: Update looks the
                // node up again by position.
                currentNode = null;
            }
            return null;
        }
    }

    public void NodeAdded() {
        if (disappearWithNode) {
            gameObject.SetActive(true);
        }
    }

    public Node GetNode() {
        return currentNode;
    }

    /// <summary>
    /// Either name may be null, to only clear or only set a terrain flag on the animator.
    /// </summary>
    public void ChangeTerrain(string oldTerrain, string newTerrain) {
        if (oldTerrain != null) {
            animationController.SetBool(TerrainManager.GetAnimatorParameter(oldTerrain), false);
        }
        if (newTerrain != null) {
            animationController.SetBool(TerrainManager.GetAnimatorParameter(newTerrain), true);
        }
    }

    /// <summary>
    /// Quarter turn with y as world z: (1, 0) becomes (0, -1) and (0, 1) becomes (1, 0). Because
    /// the x component alone picks the branch, only axis-aligned vectors turn cleanly.
    /// </summary>
    public static Vector2 TurnRight(Vector2 vec) {
        if (vec.x != 0) {
            vec.y = -vec.x;
            vec.x = 0;
        } else {
            vec.x = vec.y;
            vec.y = 0;
        }
        return vec;
    }

    /// <summary>
    /// (1, 0) becomes (0, 1) and (0, 1) becomes (-1, 0).
    /// </summary>
    public static Vector2 TurnLeft(Vector2 vec) {
        if (vec.x != 0) {
            vec.y = vec.x;
            vec.x = 0;
        } else {
            vec.x = -vec.y;
            vec.y = 0;
        }
        return vec;
    }

    public static Vector2 TurnAround(Vector2 vec) {
        vec.x = -vec.x;
        vec.y = -vec.y;
        return vec;
    }
}
