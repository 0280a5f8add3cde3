/*
 * Drives a ghost that walks from node to node while both the ghost and its tombstone stand in
 * shadow. The object's first child is the ghost and its second child is the tombstone, which
 * occupies the node the ghost counts as standing on. Each Update tests the tombstone first:
 * entering shadow spawns the ghost there and untriggers the node, entering light hides the ghost
 * and triggers the node, and steady light pins both to the node. In steady shadow the ghost
 * follows GetNextNode, holding an offset from its current node that switches to the next node at
 * the halfway point. A lit ghost is hidden for a fixed delay.
 */
using UnityEngine;

public class Phantom : MonoBehaviour, NodeOccupier {

    private const float DEFAULT_SPEED = 1f;
    public float speed = DEFAULT_SPEED;
    public bool turnsRight = true;

    /// <summary>
    /// Number of headings GetNextNode tries before falling back to its backup neighbour.
    /// </summary>
    private const byte NUMBER_OF_DIRECTIONS = 4;
    /// <summary>
    /// Grid heading used to pick the next neighbour; GetNextNode leaves it at whichever heading it
    /// chose.
    /// </summary>
    public Vector2 direction = new Vector2(1f, 0f);

    private const float GHOST_REAPPEAR_TIMER = 3f;
    private const float RADIUS = 0.5f;

    private static string TRIGGER_HIDE = "triggerHide";
    private static string TRIGGER_SPAWN = "triggerSpawn";
    private static string WALK_SPEED = "WalkSpeed";

	public Renderer[] blockingRends;
	public WssLight[] wssLights;
    public Node[] allowedNodes;
    public Node[] disallowedNodes;

	public string onAppearSound;
	public string onDisappearSound;

	public string duringSound;
	private AudioSource duringSource;
	/// <summary>
	/// Volume the looping during-sound is moved toward; zero once the ghost hides, and Update
	/// returns the source when it reaches zero.
	/// </summary>
	private float duringSourceTargetVolume;
	private float duringSourcePreviousVolume;
	private float duringSourceFadeTimer;
	private static float DURING_SOURCE_FADE_TIME = 0.1f;

	private GameObject ghostObject;
	private GameObject tombstoneObject;
	private bool tombstoneInShadow;
	/// <summary>
	/// Seconds left before a ghost hidden by light reappears at the tombstone; it only counts down
	/// while the tombstone is in shadow.
	/// </summary>
	private float ghostReappearTimer;

    private Node currentNode;
    private Node previousNode;
    private Node targetNode;

	/// <summary>
	/// Offset of the ghost from currentNode's position; the ghost is drawn at node position plus
	/// this offset.
	/// </summary>
	private Vector3 relativePosition;
	/// <summary>
	/// Node yaw from the previous frame, used to turn relativePosition along with a rotating node.
	/// </summary>
	private float currentNodePreviousYRot;
	private static int DEGREES_PER_SECOND = 540;

    private bool triggeredMyNode;

    private Animator animator;

    private AudioSource playingAppearSource;
    private AudioSource playingDisappearSource;

    private GameObject innerGhostObject;
    /// <summary>
    /// Cached activeSelf of the inner ghost, so Update can detect the frame it first becomes
    /// active.
    /// </summary>
    private bool innerGhostObjectActive;

	void Start () {
		ghostObject = transform.GetChild(0).gameObject;
		tombstoneObject = transform.GetChild(1).gameObject;

        // Passing true lets GetComponentInChildren find the Animator even while the ghost object
        // is inactive.
        animator = ghostObject.GetComponentInChildren<Animator>(true);

        innerGhostObject = ghostObject.transform.GetChild(0).gameObject;
        innerGhostObjectActive = innerGhostObject.activeSelf;

		currentNode = Node.GetNodeAt (transform.position, 0);
        currentNode.SetOccupiedBy(this.gameObject);
        previousNode = currentNode;
    }
	
	void Update () {
        if (!GameController.GetLevelStarted()) return;

        // Dropping finished sources lets the next appear or disappear call play a new sound
        // instead of being skipped.
        if (playingAppearSource && !playingAppearSource.isPlaying) {
            playingAppearSource = null;
        }
        if (playingDisappearSource && !playingDisappearSource.isPlaying) {
            playingDisappearSource = null;
        }
        if (duringSource) {
            if (duringSource.volume != duringSourceTargetVolume) {
                duringSource.volume = Mathf.Lerp(duringSourceTargetVolume, duringSourcePreviousVolume, duringSourceFadeTimer / DURING_SOURCE_FADE_TIME);
            }
            if (duringSource.volume <= 0f) {
                SoundManager.ReturnAudioSource(duringSource);
                duringSource = null;
            }
        }

        // currentNode is null after NodeRemoved or a failed lookup, so the node under the
        // tombstone is looked up again each frame until one is found that passes the allowed and
        // disallowed lists.
        if (!currentNode) {
            currentNode = Node.GetNodeAt(tombstoneObject.transform.position, 0);
            if (!currentNode ||
                ((allowedNodes.Length != 0 && System.Array.IndexOf(allowedNodes, currentNode) < 0) ||
                System.Array.IndexOf(disallowedNodes, currentNode) >= 0)) {
                currentNode = null;
                return;
            }
            currentNode.SetOccupiedBy(this.gameObject);
            currentNodePreviousYRot = currentNode.transform.rotation.eulerAngles.y;
        }

		bool tombstoneIsInShadow = PortalMonolith.IsInShadow (tombstoneObject.transform.position, wssLights, blockingRends, doHeight:true, RADIUS, 0.7f);
        // On the frame the inner ghost turns active, the tombstone's current state is applied in
        // full instead of waiting for a shadow change.
        if (!innerGhostObjectActive && innerGhostObject.activeSelf) { // I know, this is awkwardly coded, sorry
            innerGhostObjectActive = true;
            if (tombstoneIsInShadow) {
                TombstonePutInShadow();
            } else {
                TombstonePutInLight();
            }
            tombstoneInShadow = tombstoneIsInShadow;
        } else if (tombstoneIsInShadow && !tombstoneInShadow) {
            TombstonePutInShadow();
        } else if (!tombstoneIsInShadow && tombstoneInShadow) {
            TombstonePutInLight();
        } else if (tombstoneInShadow) {
            animator.SetFloat(WALK_SPEED, 0f);

            if (ghostReappearTimer > 0f) {
                ghostReappearTimer -= Time.deltaTime;
                if (ghostReappearTimer <= 0f) {
                    GhostReappear();
                }
            }

            // A timer at zero or below means the ghost is visible; seeing it lit starts the hide
            // and reappear cycle.
            if (ghostReappearTimer <= 0f) {
                if (!PortalMonolith.IsInShadow(ghostObject.transform.position, wssLights, blockingRends, doHeight: true, RADIUS, 0.7f)) {
                    GhostPutInLight();
                } else {
                    if (!targetNode) {
                        targetNode = GetNextNode(currentNode);
                        if (targetNode) {
                            previousNode = currentNode;
                        }
                    }

                    if (targetNode) {
                        if (!Node.CanMoveTo(targetNode, currentNode, this.gameObject)) {
                            // A blocked target is replaced by the current node, so later frames
                            // aim the ghost back toward its own node.
                            targetNode = currentNode;
                            return;
                        }

                        float distToTravel = speed * Time.deltaTime;
                        // Measures from the ghost's current offset, so this is the remaining
                        // distance to the target rather than the full gap between nodes.
                        float distBetweenNodes = Vector3.Magnitude(targetNode.GetPosition() - currentNode.GetPosition() - relativePosition);

                        animator.SetFloat(WALK_SPEED, 1f);

                        // Each pass spends the distance to one node and chains onto the next.
                        // Example: speed 1 and deltaTime 0.5 give 0.5; with 0.3 left to the target
                        // the ghost arrives, and 0.2 carries toward the next node if one exists.
                        while (distToTravel >= distBetweenNodes && distToTravel > 0f) {
                            distToTravel -= distBetweenNodes;
                            relativePosition = Vector3.zero;

                            if (currentNode != targetNode) {
                                tombstoneObject.transform.position = targetNode.transform.position;

                                currentNode.SetOccupiedBy(null);
                                targetNode.SetOccupiedBy(this.gameObject);

                                currentNode = targetNode;
                                currentNodePreviousYRot = targetNode.transform.rotation.eulerAngles.y;
                            }

                            targetNode = GetNextNode(currentNode);
                            if (targetNode && Node.CanMoveTo(targetNode, currentNode, this.gameObject)) {
                                distBetweenNodes = Vector3.Magnitude(targetNode.GetPosition() - currentNode.GetPosition());
                                previousNode = currentNode;
                            } else {
                                targetNode = null;
                                distToTravel = 0f;
                            }

                        }
                        // Leftover distance only remains when the loop ended short of a valid
                        // target, so targetNode is non-null here.
                        if (distToTravel > 0f) {
                            relativePosition += Vector3.Normalize(targetNode.GetPosition() - currentNode.GetPosition() - relativePosition) * distToTravel;
                            distToTravel = 0f;
                        }

                        if (targetNode && targetNode != currentNode) {
                            // Squared gap divided by four is the squared half distance, which
                            // avoids square roots.
                            float sqrHalfDist = Vector3.SqrMagnitude(targetNode.GetPosition() - currentNode.GetPosition()) / 4f;
                            if (Vector3.SqrMagnitude(relativePosition) > sqrHalfDist) {
                                // Past halfway the tombstone hops to the target. If that spot is
                                // lit, the hop is undone and the ghost heads back.
                                tombstoneObject.transform.position = targetNode.transform.position;
                                if (!PortalMonolith.IsInShadow(tombstoneObject.transform.position, wssLights, blockingRends, doHeight: true, RADIUS, 0.7f)) {
                                    tombstoneObject.transform.position = currentNode.transform.position;
                                    targetNode = currentNode;
                                } else {
                                    previousNode = currentNode;
                                    currentNode.SetOccupiedBy(null);
                                    targetNode.SetOccupiedBy(this.gameObject);

                                    // Rebases the offset onto the new node. Example: nodes 1 apart
                                    // with the ghost 0.6 along gives an offset of 0.4 short of the
                                    // new node, pointing back toward the old one.
                                    relativePosition = currentNode.GetPosition() + relativePosition - targetNode.GetPosition();
                                    currentNode = targetNode;
                                    currentNodePreviousYRot = targetNode.transform.rotation.eulerAngles.y;
                                }
                            }
                        }
                    }

                    // Rotates the offset by the node's yaw change since last frame, so the ghost
                    // rides along with a turning node.
                    float rotDelta = currentNode.transform.rotation.eulerAngles.y - currentNodePreviousYRot;
                    currentNodePreviousYRot = currentNode.transform.rotation.eulerAngles.y;
                    relativePosition = Quaternion.AngleAxis(rotDelta, Vector3.up) * relativePosition;

                    Vector3 prevGhostPosition = ghostObject.transform.position;
                    ghostObject.transform.position = currentNode.GetPosition() + relativePosition;
                    // A step into light is undone and the ghost turns back toward previousNode,
                    // with its offset rebuilt from the restored position.
                    if (!PortalMonolith.IsInShadow(ghostObject.transform.position, wssLights, blockingRends, doHeight: true, RADIUS, 0.7f)) {
                        targetNode = previousNode;
                        ghostObject.transform.position = prevGhostPosition;
                        relativePosition = prevGhostPosition - currentNode.GetPosition();
                        currentNodePreviousYRot = currentNode.transform.rotation.eulerAngles.y;
                    }

                    float angle = 0f;
                    if (Vector3.SqrMagnitude(relativePosition) > 0f) {
                        Vector2 realDir = new Vector2(relativePosition.x, relativePosition.z);
                        // While leaving its own node, the offset points the way the ghost moves.
                        // After the handover, or when walking back, it points away from the
                        // heading, so the reversed offset is used. The sign flip maps the xz angle
                        // onto Unity's clockwise yaw.
                        if (currentNode == previousNode && currentNode != targetNode) {
                            angle = Vector2.Angle(Vector2.right, realDir) * -Mathf.Sign(realDir.y);
                        } else {
                            angle = Vector2.Angle(Vector2.right, -realDir) * Mathf.Sign(realDir.y);
                        }


                        float curGhostAngle = ghostObject.transform.rotation.eulerAngles.y;

                        // Example: current 350 and target 10 differ by 340, so current becomes -10
                        // and the turn is 20 degrees.
                        if (Mathf.Abs(curGhostAngle - angle) > 180f) { // 350 degrees is closer to 0 than it is to 350
                            if (curGhostAngle > angle) {
                                curGhostAngle -= 360f;
                            } else {
                                angle -= 360f;
                            }
                        }
                        // Caps turning at DEGREES_PER_SECOND; at a deltaTime of 0.02 that is 10.8
                        // degrees per frame.
                        if (Mathf.Abs(angle - curGhostAngle) > DEGREES_PER_SECOND * Time.deltaTime) { // interpolate 
                            angle = curGhostAngle + DEGREES_PER_SECOND * Time.deltaTime * Mathf.Sign(angle - curGhostAngle);
                        }
                    } else {
                        // With no offset there is no heading to face, so the ghost only turns with
                        // its node.
                        angle = ghostObject.transform.rotation.eulerAngles.y + rotDelta;
                    }
                    ghostObject.transform.rotation = Quaternion.AngleAxis(angle, Vector3.up);

                }
            }
        } else {
            // While the tombstone stays lit, the ghost and tombstone both sit on the node's
            // position.
            tombstoneObject.transform.position = currentNode.GetPosition();
            ghostObject.transform.position = currentNode.GetPosition();
        }
		// Stored for the transition checks on the next frame.
		tombstoneInShadow = tombstoneIsInShadow;
    }

	// Returns the next node for the ghost to move to, based on direction and allowed / disallowed nodes
	private Node GetNextNode (Node fromNode) {
		Node n = null;
        Node backup = null;

		Vector2 origDir = direction;

        // Each failed heading is turned with the Walker helpers. Headings 1 and 2 turn the way
        // turnsRight selects, and heading 3 turns the opposite way.
        for (byte i = 0; i < NUMBER_OF_DIRECTIONS; i++) {
            n = fromNode.GetNeighborInDirection(direction);

            // The first allowed neighbour and its heading are kept in case no neighbour is in
            // shadow.
            if (!backup && NodeIsAllowed(n)) {
                backup = n;
                origDir = direction;
            }

            if (n && NodeIsAllowed(n) && PortalMonolith.IsInShadow(n.gameObject.transform.position, wssLights, blockingRends, doHeight: true, RADIUS, 0.7f)) {
                return n;
            }
			switch (i) {
				case 0: direction = turnsRight ? Walker.TurnRight (direction) : Walker.TurnLeft (direction); break;
				case 1: direction = Walker.TurnAround (direction); break;
				case 2: direction = turnsRight ? Walker.TurnLeft (direction) : Walker.TurnRight(direction); break;
			}
		}
        // If no neighbour is shaded, direction goes back to the backup's heading, or the starting
        // heading if there is no backup, and the backup is returned, which may be null.
        direction = origDir;
        return backup;
	}

	private bool NodeIsAllowed (Node n) {
        return (allowedNodes.Length == 0 || System.Array.IndexOf(allowedNodes, n) >= 0) &&
            System.Array.IndexOf(disallowedNodes, n) < 0 &&
            Node.CanMoveTo(n, currentNode, this.gameObject);
	}

	/// <summary>
	/// Spawns the ghost on the tombstone and starts the looping sound at volume zero with its
	/// original volume as the target. It then untriggers the node the ghost stands on.
	/// </summary>
	private void TombstonePutInShadow () {
        if (!innerGhostObject.activeSelf) {
            return;
        }
		ghostObject.transform.position = tombstoneObject.transform.position;
		relativePosition = Vector3.zero;
		ghostObject.SetActive (true);

		if (!playingAppearSource) {
            playingAppearSource = SoundManager.PlaySound(onAppearSound, spatialBlend: -1f);
		}

        animator.SetTrigger(TRIGGER_SPAWN);

        duringSource = SoundManager.GetAudioSource(duringSound, spatialBlend: -1f);
        if (duringSource) {
            duringSource.loop = true;
            duringSource.Play();

            duringSourceTargetVolume = duringSource.volume;
            duringSourcePreviousVolume = 0f;
            duringSource.volume = 0f;
        }

        ((Triggerable)currentNode).Untrigger(this.gameObject);
    }
	private void TombstonePutInLight() {
        if (!innerGhostObject.activeSelf) {
            return;
        }

        // A positive timer means GhostPutInLight already hid the ghost, so only the node signal
        // and the timer reset are needed.
        if (ghostReappearTimer <= 0f) {
            if (!playingDisappearSource) {
                playingDisappearSource = SoundManager.PlaySound(onDisappearSound, spatialBlend: -1f);
            }

            animator.SetTrigger(TRIGGER_HIDE);
            ghostObject.SetActive(false);

            duringSourceTargetVolume = 0f;
            if (duringSource) {
                duringSourcePreviousVolume = duringSource.volume;
            }
        }
        ((Triggerable)currentNode).Trigger(this.gameObject);
        // Clearing the timer keeps the ghost hidden until the tombstone next enters shadow,
        // instead of letting it reappear on its own.
        ghostReappearTimer = 0f;
    }
	/// <summary>
	/// Hides the ghost while the tombstone stays on its node, then starts the countdown that
	/// GhostReappear ends.
	/// </summary>
	private void GhostPutInLight() {
        if (!innerGhostObject.activeSelf) {
            return;
        }

        if (!playingDisappearSource) {
            playingDisappearSource = SoundManager.PlaySound(onDisappearSound, spatialBlend: -1f);
        }

        animator.SetTrigger(TRIGGER_HIDE);
        ghostObject.SetActive(false);

        duringSourceTargetVolume = 0f;
        if (duringSource) {
            duringSourcePreviousVolume = duringSource.volume;
        }
        ghostReappearTimer = GHOST_REAPPEAR_TIMER;
    }

	/// <summary>
	/// Works like TombstonePutInShadow but leaves the node untriggered, because the tombstone never
	/// left the shadow.
	/// </summary>
	private void GhostReappear() {
        if (!innerGhostObject.activeSelf) {
            return;
        }

        ghostObject.transform.position = tombstoneObject.transform.position;
		relativePosition = Vector3.zero;
		ghostObject.SetActive(true);

		if (!playingAppearSource) {
            playingAppearSource = SoundManager.PlaySound(onAppearSound, spatialBlend: -1f);
        }

        animator.SetTrigger(TRIGGER_SPAWN);

        duringSource = SoundManager.GetAudioSource(duringSound, spatialBlend: -1f);
        if (duringSource) {
            duringSource.loop = true;
            duringSource.Play();

            duringSourceTargetVolume = duringSource.volume;
            duringSourcePreviousVolume = 0f;
            duringSource.volume = 0f;
        }
    }

	// NodeOccupier Functions

    public NodeOccupier NodeRemoved() {
        // Clearing every node reference makes the next Update search for a node under the
        // tombstone.
        currentNode = null;
        previousNode = null;
        targetNode = null;
        return null;
    }

	public void NodeAdded() {
	}

	public Node GetNode() {
		return currentNode;
	}

    public void ChangeTerrain(string oldTerrain, string newTerrain) {

    }
}
