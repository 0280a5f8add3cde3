using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Platform that steps through a cycle of local positions on Trigger/Untrigger, shaking while it
/// moves and re-linking its child nodes when it arrives. Entry 0 of targetPositions is always the
/// resting position captured in Init.
/// </summary>
public class MovingObject : Shaker, Triggerable {

    private static float DEFAULT_SPEED = 2.5f;
    public float speed = DEFAULT_SPEED;

    public float shakeTimer = 0.5f;
    public float shakeRadius = 0.1f;
    public float duringShakeRadius = 0.02f;

    public List<Vector3> targetPositions;
    public string[] sounds;

    public GameObject[] triggers;
    public GameObject[] scaleOnMove;

    public bool useChildTransformPositions;
    public bool use2DSound;

    public bool triggersOnce;
    public bool verbose;

    private GameObject objectToMove;
    private Vector3 targetPos;
    private List<Node> nodes;
    private Vector3 startingPosition;

    private Triggerable[] triggerables;
    private Scalable[] scalables;

    private bool inited = false;
    private bool hasTriggered = false;

    private int curChild;

	// Inits in Awake() in order to allow a player monolith
	// to snap to back to back monoliths during its own Init() call
	void Awake () {
		if (!inited)
			Init();
	}
	
	// Have to recalculate nodes since they are generated in the editor
	void Init () {
		inited = true;

		// The first child is the part that moves, so the target children used by
		// useChildTransformPositions include it as index 0.
		objectToMove = transform.GetChild(0).gameObject;
		nodes = new List<Node>(objectToMove.GetComponentsInChildren<Node>()); 

		myPos = objectToMove.transform.localPosition;
		targetPos = myPos;
		// Init inserts the starting position at index 0, so a second Init call would insert it
		// again; the inited flag prevents that.
		targetPositions.Insert(0, myPos);

        startingPosition = objectToMove.transform.localPosition;
	}

    void Start () {
        triggerables = new Triggerable[triggers.Length];
        for (byte i = 0; i < triggers.Length; i++) {
            triggerables[i] = triggers[i].GetComponent<Triggerable>();
        }
        scalables = new Scalable[scaleOnMove.Length];
        for (byte i = 0; i < scaleOnMove.Length; i++) {
            scalables[i] = scaleOnMove[i].GetComponent<Scalable>();
        }
	}

    void Update() {
        if (myPos != targetPos) {
            Vector3 diff = targetPos - myPos;
            // Sign of the summed components gives scalables a forward or backward direction,
            // assuming movement runs along one axis; a diagonal move with opposite components can
            // cancel to 0, which Mathf.Sign maps to 1.
            float sign = Mathf.Sign(diff.x + diff.y + diff.z);
            float travelDist = speed * Time.deltaTime;
            float sqrDist = Vector3.SqrMagnitude(myPos - targetPos);
            float travelled = travelDist;
            // Squared lengths are compared to avoid a square root each frame. If this frame's step
            // would reach, pass or land within Vector3 equality of the target, the platform snaps
            // onto it instead.
            Vector3 step = Vector3.Normalize(targetPos - myPos)*travelDist;
            if(travelDist*travelDist < sqrDist && myPos + step != targetPos) {
                myPos += step;
            } else {
                myPos = targetPos;
                objectToMove.transform.localPosition = myPos;
                // On arrival only the remaining distance counts, e.g. speed 2.5 over 0.1s is 0.25,
                // but with 0.1 left scalables get 0.1.
                travelled = Mathf.Sqrt(sqrDist);

                for (int j = 0; j < nodes.Count; j++) {
                    // Nodes are re-linked only after the final position is set, so edges are built
                    // against where the platform actually rests.
                    nodes[j].RecalculateEdges(true);
                }

                for (byte i = 0; i < triggerables.Length; i++) {
                    triggerables[i].Trigger(this.gameObject);
                }

                StartShake(shakeTimer, shakeRadius);
                SetAmbientShake(0f);
            }
            for (byte i = 0; i < scalables.Length; i++) {
                scalables[i].Scale(travelled*sign, this.gameObject);
            }
        }
        // Runs every frame, even when still, so shake offsets keep being applied to the moving
        // child.
        DoUpdate(objectToMove, true);
    }

	private void DoMove(sbyte direction) {
		// With triggersOnce, only the first Trigger or Untrigger has any effect.
		if(!triggersOnce || !hasTriggered) {
			hasTriggered = true;

            if (this.gameObject.activeInHierarchy) {
                // Sound index follows curChild before it advances, so each sound belongs to the
                // position being left. A shorter array just stays silent for the later positions.
                if (sounds.Length > curChild) {
                    if (use2DSound) {
                        SoundManager.PlaySound(sounds[curChild], -1f, 1f, 0f);
                    } else {
                        SoundManager.PlaySoundAt(
                            sounds[curChild],
                            transform.position,
                            0.5f,
                            -1f,
                            1f,
                            0f,
                            1f,
                            500f,
                            AudioRolloffMode.Logarithmic
                        );
                    }
                }

                // The grid is unlinked only when starting from rest; re-targeting mid-move leaves
                // it already disconnected.
                if (myPos == targetPos) {
                    Node.DisconnectGroup(nodes);
                }
                if (useChildTransformPositions) {
                    // direction is +1 or -1, and C# % keeps the sign of the left side, so 0 + -1
                    // gives -1 and needs the wrap below, e.g. -1 + 3 children = 2.
                    curChild = (curChild + direction) % transform.childCount;
                    // Ensure that curChild is positive so we don't get an OutOfRange exception with array index
                    if (curChild < 0)
                        curChild += transform.childCount;
                    targetPos = transform.GetChild(curChild).localPosition;
                } else {
                    curChild = (curChild + direction) % targetPositions.Count;
                    // Ensure that curChild is positive so we don't get an OutOfRange exception with array index
                    if (curChild < 0)
                        curChild += targetPositions.Count;
                    targetPos = targetPositions[curChild];
                }

                StartShake(shakeTimer, shakeRadius);
                SetAmbientShake(duringShakeRadius);
            } else {
				// An inactive object may not have run Awake yet, so Init is forced before the
				// target list is used. Only the target changes here; no sound or shake plays.
				if (!inited)
					Init();
				if (useChildTransformPositions) {
					// We don't need to disconnect the group here because
					// it is initialized in the Init() call
					curChild = (curChild + direction) % transform.childCount;
					// Ensure that curChild is positive so we don't get an OutOfRange exception with array index
					if (curChild < 0)
						curChild += transform.childCount;
					targetPos = transform.GetChild(curChild).localPosition;
				} else {
					curChild = (curChild + direction) % targetPositions.Count;
					// Ensure that curChild is positive so we don't get an OutOfRange exception with array index
					if (curChild < 0)
						curChild += targetPositions.Count;
					targetPos = targetPositions[curChild];
				}
			}
		}
	}

    void Triggerable.Trigger(GameObject triggeredBy) {
        DoMove(1);
    }

    void Triggerable.Untrigger(GameObject triggeredBy) {
        DoMove(-1);
    }

}
