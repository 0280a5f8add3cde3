/*
 * Moves the single player object along the nextNode chain that Node's pathfinding writes, one node
 * at a time, and exposes its state through a static instance. Each Update fades the lantern range,
 * then picks the next target node. It advances the player by a terrain-scaled distance and hands
 * node ownership over halfway, firing each node's Trigger and Untrigger on the way. Position is
 * stored as an offset from currentNode, so a node that moves or turns carries the player with it.
 * Broken links under the player play stumble animations, and NodeRemoved reacts when the occupied
 * node is disabled.
 */
using UnityEngine;

public class Player : MonoBehaviour, NodeOccupier
{
    /// <summary>
    /// Set in every Awake; all static methods except GetTargetNode and GetPlayer use it unchecked,
    /// so they need a player that has woken.
    /// </summary>
    private static Player _instance;

    private const float DEFAULT_SPEED = 4.0f;
    private const float MAX_SPEED = 8.0f;
    private const float SPEED_INCREASE_ON_CLICK = 1.0f;
    private const float ANIMATION_WALK_SPEED = 2f;
    private const int DEGREES_PER_SECOND = 900;
    /// <summary>
    /// A quarter unit, squared: stumbles only play once the player is more than 0.25 units from its
    /// node's center.
    /// </summary>
    private const float STUMBLE_DISTANCE_SQR = (1f/4f) * (1f / 4f);

    /// <summary>
    /// Raised by MultiClick up to MAX_SPEED and put back to DEFAULT_SPEED whenever the player stops
    /// or is disabled.
    /// </summary>
    private float speed = DEFAULT_SPEED;
    /// <summary>
    /// currentNode is the node the player occupies. On the half of a step leaving it, previousNode
    /// equals currentNode; after the halfway handoff, previousNode is the node just left.
    /// targetNode can be currentNode itself when walking back to its center.
    /// </summary>
    private Node currentNode;
    private Node previousNode;
    private Node targetNode;
    private Node nextTargetNode;
    /// <summary>
    /// Whether currentNode's Trigger has fired for this visit; cleared on each node change so it
    /// fires once on reaching the center.
    /// </summary>
    private bool currentNodeTriggered;
    private const string ANIMATION_SPEED_PARAM = "WalkSpeed";
    private const string DANGER_PARAM = "isInDanger";
    private const string TUNING_LANTERN_ANIM_NAME = "isTuningLantern";
    private const string STUMBLE_BACK_ANIM_NAME = "triggerStumbleBack";
    private const string STUMBLE_FORWARD_ANIM_NAME = "triggerJumpForward";
    private Animator animationController;
    /// <summary>
    /// Player position minus currentNode.GetPosition(); zero at the node's center.
    /// </summary>
    private Vector3 relativePositionFromCurrentNode;
    /// <summary>
    /// The node's Y angle last frame, used to turn the offset when the node rotates.
    /// </summary>
    private float currentNodePreviousYRot;
    private WssLight lantern;
    private float previousLanternRadius;
    private float targetLanternRadius;
    /// <summary>
    /// Counts down from lanternChangeMaxTimer; a max of zero means no fade is running.
    /// </summary>
    private float lanternChangeTimer;
    private float lanternChangeMaxTimer;
    /// <summary>
    /// Last frame's connectedToPrevious, so a forward stumble plays only on the frame a link
    /// breaks.
    /// </summary>
    private bool previousWasConnectedToCurrent;
    /// <summary>
    /// Facing in degrees requested by LookAt; -1 means none.
    /// </summary>
    private float targetRotation = -1;
    private bool stumbling;
    /// <summary>
    /// Counts blocked frames before the walk animation and speed are reset.
    /// </summary>
    private float stopDelayCounter;

    void Awake()
    {
        _instance = this;
        animationController = GetComponentInChildren<Animator>();
        lantern = GetComponentInChildren<WssLight>();
        if(lantern)
        {
            // The starting range becomes the previous end of the first fade or swap.
            previousLanternRadius = lantern.range;
        }
    }

    void Start()
    {
        // The player must start exactly on a layer-0 walking point; that node is occupied and
        // triggered at once.
        currentNode = Node.GetNodeAt(transform.position);
        currentNode.SetOccupiedBy(gameObject);
        ((Triggerable)currentNode).Trigger(gameObject);
        previousNode = currentNode;
        currentNodePreviousYRot = currentNode.transform.eulerAngles.y;
        animationController.SetBool(TerrainManager.GetAnimatorParameter(currentNode.terrain), true);
    }
    
    void Update()
    {
        if(lanternChangeMaxTimer > 0.0f)
        {
            lanternChangeTimer -= Time.deltaTime;
            // Lerp goes from the previous radius at a full timer to the target at zero, so a 2 s
            // fade is halfway after 1 s; a negative ratio clamps to the target.
            lantern.SetRange(Mathf.Lerp(targetLanternRadius, previousLanternRadius, lanternChangeTimer / lanternChangeMaxTimer));
            if(lanternChangeTimer <= 0.0f)
            {
                lanternChangeMaxTimer = 0.0f;
            }
        }

        // While disabled the player neither moves nor turns; only the lantern keeps fading.
        if (GameController.GetPlayerDisabled())
        {
            animationController.SetFloat(ANIMATION_SPEED_PARAM, 0f);
            speed = DEFAULT_SPEED;
            return;
        }

        // A null currentNode, as left by NodeRemoved, is found again from the current position.
        if (!currentNode)
        {
            currentNode = Node.GetNodeAt(transform.position);
            if (!currentNode)
            {
                Debug.LogError("Player doesn't have a current node!");
                return;
            }
        }

        if (!targetNode || !Node.CanMoveTo(targetNode, currentNode, gameObject))
        {
            // The stop happens on the sixth blocked frame counted since the last reset; walking
            // does not clear the counter, so it carries over between stops.
            if(stopDelayCounter < 5)
            {
                stopDelayCounter++;
            }
            else
            {
                stopDelayCounter = 0;
                animationController.SetFloat(ANIMATION_SPEED_PARAM, 0f);
                speed = DEFAULT_SPEED;
            }
        }
        else
        {
            animationController.SetFloat(ANIMATION_SPEED_PARAM, ANIMATION_WALK_SPEED);
        }

        if (!targetNode)
        {
            targetNode = GetNextNode(currentNode);

            if (!targetNode)
            {
                animationController.SetFloat(ANIMATION_SPEED_PARAM, 0f);
                speed = DEFAULT_SPEED;
            }
            else
            {
                previousNode = currentNode;
                SetDanger(false);

                nextTargetNode = GetNextNode(targetNode);
                // When the node after next is diagonal to this one, the corner is cut by rewriting
                // currentNode's nextNode to skip the middle node; a null nextTargetNode gives
                // false.
                if (currentNode.IsDiagonallyConnectedTo(nextTargetNode))
                {
                    currentNode.SetNextNode(nextTargetNode);
                    targetNode = nextTargetNode;
                }
            }
        }

        if(currentNode != targetNode)
        {
            // A target that lost its link while the player is already off-center plays the back
            // stumble.
            if(targetNode && !currentNode.IsConnectedTo(targetNode) && !currentNode.IsDiagonallyConnectedTo(targetNode)
                && relativePositionFromCurrentNode.sqrMagnitude > STUMBLE_DISTANCE_SQR)
            {
                animationController.SetTrigger(STUMBLE_BACK_ANIM_NAME);
                stumbling = true;
            }

            // A target that is neither currentNode's nextNode nor diagonal to it is replaced by
            // currentNode, so the player heads back to its center.
            if (currentNode.GetNextNode() != targetNode && !currentNode.IsDiagonallyConnectedTo(targetNode))
            {
                targetNode = currentNode;
            }   
        }
        // From here targetNode is either currentNode's nextNode or currentNode. Right after the
        // halfway handoff it equals currentNode, so the player finishes walking to the new center.
        if(targetNode != currentNode.GetNextNode())
        {
            targetNode = currentNode;
        }

        // A forward stumble needs a link that existed last frame and is gone now, with the player
        // off-center on a node other than the one it left.
        bool connectedToPrevious = previousNode && (currentNode.IsConnectedTo(previousNode) || currentNode.IsDiagonallyConnectedTo(previousNode));

        if (!connectedToPrevious && previousWasConnectedToCurrent && currentNode != previousNode
            && relativePositionFromCurrentNode.sqrMagnitude > STUMBLE_DISTANCE_SQR)
        {
            animationController.SetTrigger(STUMBLE_FORWARD_ANIM_NAME);
            stumbling = true;
        }

        previousWasConnectedToCurrent = connectedToPrevious;

        if (targetNode)
        {
            // Still on the leaving half and the target is now blocked: turn back toward
            // currentNode's center.
            if(currentNode == previousNode && targetNode != currentNode && !Node.CanMoveTo(targetNode, currentNode, gameObject))
            {
                targetNode = currentNode;
                relativePositionFromCurrentNode = currentNode.GetPosition() + relativePositionFromCurrentNode - targetNode.GetPosition();
            }

            float s = speed;
            // Behind a Walker standing on the node past the target, the player moves at 99% of
            // that Walker's speed.
            if(targetNode.GetNextNode() && targetNode.GetNextNode().GetOccupiedBy())
            {
                Walker w = targetNode.GetNextNode().GetOccupiedBy().GetComponent<Walker>();
                if(w)
                {
                    s = w.speed * 0.99f;
                }
            }

            // Frame distance divided by the terrain cost of the node being left: speed 4, 0.02 s
            // and cost 2 give 0.04 units.
            float moveDistRemaining = (s * Time.deltaTime)/TerrainManager.GetTerrainCost(currentNode.terrain);
            float distToNextNode = Vector3.Magnitude(targetNode.GetPosition() - currentNode.GetPosition() - relativePositionFromCurrentNode);
            // Each pass reaches one node center and carries the leftover onto the next leg, so a
            // long frame can cross several nodes. A stop sets the remainder to zero, which ends
            // the loop.
            while (moveDistRemaining >= distToNextNode && moveDistRemaining > 0.0f)
            {
                moveDistRemaining -= distToNextNode;
                relativePositionFromCurrentNode = Vector3.zero;
                stumbling = false;

                // Arriving at a different node without the halfway handoff: ownership, triggers
                // and terrain flags switch here.
                if (currentNode != targetNode)
                {                    
                    currentNode.SetOccupiedBy(null);
                    targetNode.SetOccupiedBy(gameObject);
                    ((Triggerable)currentNode).Untrigger(gameObject);
                    currentNode = targetNode;
                    HandleNodeTerrainChange();
                    currentNodeTriggered = false;
                    currentNodePreviousYRot = targetNode.transform.rotation.eulerAngles.y;
                }

                if (!currentNodeTriggered)
                {
                    ((Triggerable)currentNode).Trigger(gameObject);
                    currentNodeTriggered = true;
                }

                targetNode = GetNextNode(currentNode);
                if (targetNode)
                {
                    nextTargetNode = GetNextNode(targetNode);
                    if (nextTargetNode && currentNode.IsDiagonallyConnectedTo(nextTargetNode))
                    {
                        currentNode.SetNextNode(nextTargetNode);
                        targetNode = nextTargetNode;
                    }
                }
                if (targetNode && Node.CanMoveTo(targetNode, currentNode, gameObject))
                {
                    // At a center the offset is zero, so the next leg spans the full node-to-node
                    // distance.
                    distToNextNode = Vector3.Magnitude(targetNode.GetPosition() - currentNode.GetPosition());
                    previousNode = currentNode;
                }
                else
                {
                    // No usable next step: the player stays at this center, and
                    // currentNodeTriggered stays true so the node is not triggered again.
                    targetNode = null;
                    moveDistRemaining = 0.0f;
                    currentNodeTriggered = true;
                }
            }

            if(moveDistRemaining > 0.0f)
            {
                relativePositionFromCurrentNode += Vector3.Normalize(targetNode.GetPosition() - currentNode.GetPosition() - relativePositionFromCurrentNode) * moveDistRemaining;
                moveDistRemaining = 0.0f;
            }

            if (targetNode && targetNode != currentNode)
            {
                // Squared form of the halfway test: the offset is past half the spacing when its
                // squared length exceeds a quarter of the squared spacing.
                float sqrHalfDistance = Vector3.SqrMagnitude(targetNode.GetPosition() - currentNode.GetPosition())/4.0f;
                if(Vector3.SqrMagnitude(relativePositionFromCurrentNode) > sqrHalfDistance)
                {
                    previousNode = currentNode;
                    currentNode.SetOccupiedBy(null);
                    targetNode.SetOccupiedBy(gameObject);
                    ((Triggerable)currentNode).Untrigger(gameObject);
                    // The offset is rebased onto the new node: with nodes 1 unit apart, 0.6
                    // travelled becomes -0.4 from the target's center.
                    relativePositionFromCurrentNode = currentNode.GetPosition() + relativePositionFromCurrentNode - targetNode.GetPosition();
                    currentNode = targetNode;
                    HandleNodeTerrainChange();
                    currentNodeTriggered = false;
                    currentNodePreviousYRot = targetNode.transform.rotation.eulerAngles.y;
                }
            }
        }
        //HANDLING ROTATION
        float deltaCurrentNodeYRot = currentNode.transform.rotation.eulerAngles.y - currentNodePreviousYRot;
        currentNodePreviousYRot = currentNode.transform.rotation.eulerAngles.y;
        // The node's turn since last frame swings the offset around its center, and the idle
        // facing below, so the player rides a rotating node.
        relativePositionFromCurrentNode = Quaternion.AngleAxis(deltaCurrentNodeYRot, Vector3.up) * relativePositionFromCurrentNode;
        transform.position = currentNode.GetPosition() + relativePositionFromCurrentNode;

        float rotation = 0.0f;

        // While walking, the player faces along the offset, measured from +X in the XZ plane. On
        // the leaving half the offset points at the target. On the arriving half it points back,
        // so it is negated.
        if (!stumbling && !(Vector3.SqrMagnitude(relativePositionFromCurrentNode) <= 0.0f))
        {
            Vector2 relativeVector = new Vector2(relativePositionFromCurrentNode.x, relativePositionFromCurrentNode.z);
            if(relativeVector != Vector2.zero)
            {
                if (currentNode == previousNode && currentNode != targetNode)
                {
                    rotation = Vector2.Angle(Vector2.right, relativeVector) * -Mathf.Sign(relativeVector.y);
                }
                else
                {
                    rotation = Vector2.Angle(Vector2.right, -relativeVector) * Mathf.Sign(relativeVector.y);
                }
            }

            float cur = transform.rotation.eulerAngles.y;

            // One angle is shifted by 360 so the turn goes the short way: 350 and 10 become -10
            // and 10, a 20 degree turn.
            if(Mathf.Abs(cur - rotation) > 180.0f)
            {
                if(cur > rotation)
                {
                    cur -= 360.0f;
                }
                else
                {
                    rotation -= 360.0f;
                }
            }

            // Turning is capped at 900 degrees per second, 18 degrees in a 0.02 s frame.
            if(Mathf.Abs(rotation - cur) > DEGREES_PER_SECOND * Time.deltaTime)
            {
                rotation = cur + (DEGREES_PER_SECOND * Time.deltaTime) * Mathf.Sign(rotation - cur);
            }

            targetRotation = -1;
        }
        else if (targetRotation >= 0)
        {
            // Idle with a LookAt request: turn toward it under the same cap and clear it once
            // reached.
            float cur = transform.rotation.eulerAngles.y;

            if (Mathf.Abs(cur - targetRotation) > 180.0f)
            {
                if (cur > targetRotation)
                {
                    cur -= 360.0f;
                }
                else
                {
                    cur += 360.0f;
                }
            }

            if (Mathf.Abs(targetRotation - cur) > DEGREES_PER_SECOND * Time.deltaTime)
            {
                rotation = cur + (DEGREES_PER_SECOND * Time.deltaTime) * Mathf.Sign(targetRotation - cur);
            }
            else
            {
                rotation = targetRotation;
                targetRotation = -1;
            }
        }
        else
        {
            // Idle with no request: the facing follows the node's turn.
            rotation = transform.rotation.eulerAngles.y + deltaCurrentNodeYRot;
        }

        transform.rotation = Quaternion.AngleAxis(rotation, Vector3.up);
    }

    private Node GetNextNode(Node fromNode)
    {
        // When fromNode has no nextNode or its trigger ends the level, a redirectTo target is
        // routed with PlayerPathTo, which plans from the player's current node. fromNode's
        // nextNode is then read again; a failed route keeps the first value.
        Node n = fromNode.GetNextNode();
        if (!n || (fromNode.trigger && fromNode.trigger.triggerLevelEnd))
            if (fromNode.redirectTo && Node.PlayerPathTo(fromNode.redirectTo))
            {
                n = fromNode.GetNextNode();
                ClickDetector.ResetFinalTargetNode();
            }

        return n;
    }

    public NodeOccupier NodeRemoved()
    {
        // Runs when the occupied node is disabled; the returned null becomes that node's occupant.
        // With currentNode equal to previousNode and a target set, the player moves onto the
        // target with a forward stumble. Otherwise, if currentNode equals targetNode, it falls
        // back to previousNode with a back stumble. In any other case currentNode is cleared for
        // Update to find again.
        if(currentNode == previousNode && targetNode)
        {
            animationController.SetTrigger(STUMBLE_FORWARD_ANIM_NAME);
            stumbling = true;
            targetNode.SetOccupiedBy(gameObject);
            ((Triggerable)currentNode).Untrigger(gameObject);
            relativePositionFromCurrentNode = currentNode.GetPosition() + relativePositionFromCurrentNode - targetNode.GetPosition();
            currentNode = targetNode;
            HandleNodeTerrainChange();
            currentNodeTriggered = false;
            currentNodePreviousYRot = targetNode.transform.rotation.eulerAngles.y;
        }
        else if(currentNode == targetNode)
        {
            animationController.SetTrigger(STUMBLE_BACK_ANIM_NAME);
            stumbling = true;
            previousNode.SetOccupiedBy(gameObject);
            targetNode = previousNode;
            relativePositionFromCurrentNode = currentNode.GetPosition() + relativePositionFromCurrentNode - targetNode.GetPosition();
            // Called before currentNode changes: from the removed node's terrain to that of
            // previousNode, which targetNode now is.
            HandleNodeTerrainChange(currentNode, targetNode);
            currentNode = targetNode;
            currentNodeTriggered = false;
            currentNodePreviousYRot = targetNode.transform.rotation.eulerAngles.y;
        }
        else
        {
            currentNode = null;
        }  
        return null;
    }

    public void ChangeTerrain(string oldTerrain, string newTerrain)
    {
        // Called by Node.SetTerrain while the player occupies the node; it flips the animator
        // flags keyed by terrain name and skips null names.
        if (oldTerrain != null)
        {
            animationController.SetBool(TerrainManager.GetAnimatorParameter(oldTerrain), false);
        }
        if (newTerrain != null)
        {
            animationController.SetBool(TerrainManager.GetAnimatorParameter(newTerrain), true);
        }
    }

    private void HandleNodeTerrainChange()
    {
        // Reads previousNode and targetNode, so previousNode must hold the node being left when
        // this runs.
        HandleNodeTerrainChange(previousNode, targetNode);
    }

    private void HandleNodeTerrainChange(Node prevNode, Node target)
    {
        // Flags change only when both the terrain names and their parameters differ, so two
        // terrains sharing a parameter leave the animator alone; null or empty parameters are
        // skipped.
        if (prevNode.terrain != target.terrain)
        {
            string prevParam = TerrainManager.GetAnimatorParameter(prevNode.terrain);
            string newParam = TerrainManager.GetAnimatorParameter(target.terrain);

            if (prevParam != newParam)
            {
                if (prevParam != null && prevParam != string.Empty)
                {
                    animationController.SetBool(prevParam, false);
                }

                if (newParam != null && newParam != string.Empty)
                {
                    animationController.SetBool(TerrainManager.GetAnimatorParameter(target.terrain), true);
                }
            }
        }
    }

    public void NodeAdded()
    {
    }

    #region Statics
    public Node GetNode()
    {
        return currentNode;
    }

    public static Node GetCurrentNode()
    {
        return _instance.currentNode;
    }

    public static Node GetPreviousNode()
    {
        return _instance.previousNode;
    }

    public static Node GetTargetNode()
    {
        if (_instance)
        {
            return _instance.targetNode;
        }
        return null;
    }

    public static void ResetTargetNode()
    {
        _instance.targetNode = null;
    }

    public static Vector3 GetPlayerPosition()
    {
        return _instance.transform.position;
    }

    public static Player GetPlayer()
    {
        return _instance;
    }


    public static void LookAt(Vector3 pos)
    {
        // Heading toward pos from +X, signed by the Z difference and wrapped into [0, 360); Update
        // applies it only while the player is not walking. Example: pos 1 unit along +Z gives 90 ×
        // -1 = -90, stored as 270.
        float angle = Vector2.Angle(new Vector2(1, 0), new Vector2(pos.x - _instance.transform.position.x, pos.z - _instance.transform.position.z));
        _instance.targetRotation = angle * Mathf.Sign(_instance.transform.position.z - pos.z);
        while(_instance.targetRotation < 0)
        {
            _instance.targetRotation += 360;
        }
    }

    public static void SetDanger(bool isInDanger)
    {
        _instance.animationController.SetBool(DANGER_PARAM, isInDanger);
    }

    public static void ForceCurrentNode(Node current, Node target = null)
    {
        // Teleports the player onto current, releasing and untriggering the old node and swapping
        // terrain flags. The offset is cleared and current is occupied without being triggered,
        // because currentNodeTriggered is set. With a target, a route is planned and the player is
        // turned toward it.
        _instance.currentNode.SetOccupiedBy(null);
        ((Triggerable)_instance.currentNode).Untrigger(_instance.gameObject);
        _instance.HandleNodeTerrainChange(_instance.currentNode, current);
        _instance.currentNode = current;
        _instance.previousNode = current;
        _instance.targetNode = target;
        _instance.transform.position = current.GetPosition();
        _instance.relativePositionFromCurrentNode = Vector3.zero;
        current.SetOccupiedBy(_instance.gameObject);
        _instance.currentNodeTriggered = true;
        _instance.currentNodePreviousYRot = current.transform.rotation.eulerAngles.y;
        ClickDetector.ResetFinalTargetNode();

        if (target)
        {
            Node.PlayerPathTo(target);
            _instance.transform.rotation = Quaternion.AngleAxis(Vector2.Angle(new Vector2(target.GetPosition().x-current.GetPosition().x, target.GetPosition().z-current.GetPosition().z), Vector2.right), Vector3.up);
        }
    }

    public static void StartLanternTuning(float time)
    {
        Debug.LogError("Start Lantern Tuning called!");
    }

    public static void ChangeLanternRadius(float time, float targetRadius = 0)
    {
        // Fades from the present range to targetRadius over time seconds; a time of zero or less
        // starts no fade.
        _instance.lanternChangeTimer = time;
        _instance.lanternChangeMaxTimer = time;
        _instance.previousLanternRadius = _instance.lantern.range;
        _instance.targetLanternRadius = targetRadius;
    }

    public static void SwapLanternRadius(float time)
    {
        _instance.lanternChangeTimer = time;
        _instance.lanternChangeMaxTimer = time;
        // Reverses the last fade by swapping its ends and restarting the timer, starting from the
        // stored end rather than the present range.
        float temp = _instance.targetLanternRadius;
        _instance.targetLanternRadius = _instance.previousLanternRadius;
        _instance.previousLanternRadius = temp;
    }

    public static void MultiClick()
    {
        // From 4, four calls reach exactly 8, after which calls have no effect.
        if(_instance.speed < MAX_SPEED)
        {
            _instance.speed += SPEED_INCREASE_ON_CLICK;
        }
    }

    public static float GetSpeed()
    {
        return _instance.speed;
    }

    #endregion
}
