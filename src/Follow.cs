/*
 * Makes this object track another one each frame in one of four modes: copy its world position,
 * copy its local position, apply its frame-to-frame movement, or apply its frame-to-frame rotation
 * change. The last two are masked per axis by directionToFollow. Whenever this object actually
 * moves, every child Node is asked to rebuild its edges with true so paths match the new
 * placement. prevPos holds the last seen position or Euler angles, so the delta modes rely on
 * Start having seeded it before the first Update. Nothing happens while objectToFollow is unset.
 */
using UnityEngine;

public class Follow : MonoBehaviour {
    public enum followBehaviour {sameWorldPosition, sameLocalPosition, followMovement, followRotation}
    public followBehaviour behaviour = followBehaviour.sameWorldPosition;
    public GameObject objectToFollow;

    /// <summary>
    /// Per-axis multiplier for the movement and rotation modes; for example (1, 0, 1) follows only
    /// horizontal movement, and a negative value mirrors that axis.
    /// </summary>
    public Vector3 directionToFollow = new Vector3(1, 1, 1);
    /// <summary>
    /// Last seen position of the followed object, or its Euler angles in followRotation mode.
    /// </summary>
    private Vector3 prevPos;

    /// <summary>
    /// Child nodes, gathered on enable and again in Start, whose edges need rebuilding after this
    /// object moves.
    /// </summary>
    private Node[] nodes;

    void OnEnable()
    {
        nodes = transform.GetComponentsInChildren<Node>();
    }

	// Use this for initialization
	void Start () {
        if (!objectToFollow)
        {
            // Nothing to seed while unset; Update ignores it too.
        }
        else if (behaviour == followBehaviour.followRotation)
        {
            prevPos = objectToFollow.transform.rotation.eulerAngles;
        }
        else
        {
            prevPos = objectToFollow.transform.position;
        }

        nodes = transform.GetComponentsInChildren<Node>();
	}

    void Update()
    {
        if (objectToFollow)
        {
            Vector3 diff;
            switch (behaviour)
            {
                case followBehaviour.sameWorldPosition:
                    // Compared before copying so the nodes are rebuilt only on frames where the
                    // position really changed.
                    bool differentPosition = transform.position != objectToFollow.transform.position;
                    transform.position = objectToFollow.transform.position;

                    if (differentPosition)
                    {
                        for (int i = 0; i < nodes.Length; i++)
                        {
                            nodes[i].RecalculateEdges(true);
                        }
                    }
                    break;

                case followBehaviour.sameLocalPosition:
                    differentPosition = transform.localPosition != objectToFollow.transform.localPosition;
                    transform.localPosition = objectToFollow.transform.localPosition;

                    if (differentPosition)
                    {
                        for (int i = 0; i < nodes.Length; i++)
                        {
                            nodes[i].RecalculateEdges(true);
                        }
                    }
                    break;

                case followBehaviour.followMovement:
                    // Example: the target moves from (0,0,0) to (2,1,0) with directionToFollow
                    // (1,0,1), giving diff (2,0,0); Translate applies it in this object's local
                    // space.
                    diff = Vector3.Scale(objectToFollow.transform.position - prevPos, directionToFollow);
                    prevPos = objectToFollow.transform.position;
                    transform.Translate(diff);

                    if (nodes != null && nodes.Length > 0 && diff != Vector3.zero)
                    {
                        for (int i = 0; i < nodes.Length; i++)
                        {
                            nodes[i].RecalculateEdges(true);
                        }
                    }

                    break;

                case followBehaviour.followRotation:
                    diff = Vector3.Scale(objectToFollow.transform.rotation.eulerAngles - prevPos, directionToFollow);
                    prevPos = objectToFollow.transform.rotation.eulerAngles;
                    // The masked Euler delta is applied with Rotate, which turns about this
                    // object's local axes.
                    transform.Rotate(diff.x, diff.y, diff.z);

                    if (nodes != null && nodes.Length > 0 && diff != Vector3.zero)
                    {
                        for (int i = 0; i < nodes.Length; i++)
                        {
                            nodes[i].RecalculateEdges(true);
                        }
                    }
                    break;
            }
        }
    }

}
