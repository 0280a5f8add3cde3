/*
 * Steps through its child variants each time it enters shadow; leaving shadow does nothing.
 * PortalMonolith.IsInShadow is called with a fixed height of 0.7. With Boomerangs, the step
 * direction reverses at either end of the child list; any other behaviour wraps around. A variant
 * with a single Node is linked into the chain of the previous node.
 */
using UnityEngine;

public class Monolith : MonoBehaviour {
    public PortalMonolith.loopingBehavior behaviour;
    public float radius = (Mathf.Sqrt(2) / 2f);
    public GameObject[] blockers;
    public Renderer[] blockingRends;
    public WssLight[] wssLights;


    private bool wasInShadowPreviousFrame = false;
    private Node[][] nodes;
    /// <summary>
    /// Cached in Start, so children added later are never visited.
    /// </summary>
    private byte numChildren;
    private byte curChild;
    /// <summary>
    /// true means the next step is +1, false means −1.
    /// </summary>
    private bool direction = true;

    void Start () {
        // Logs an error for every instance that starts.
        Debug.LogError("Monolith is Deprecated? " + this);
        numChildren = (byte)transform.childCount;
        nodes = new Node[numChildren][];
        for (byte i = 0; i < numChildren; i++) {
            nodes[i] = transform.GetChild(i).GetComponentsInChildren<Node>();
        }
    }
	
	void Update () {
        bool isInShadow = PortalMonolith.IsInShadow(gameObject.transform.position, wssLights, blockingRends, true, radius, 0.7f);
        if (!wasInShadowPreviousFrame && isInShadow) {
            //Toggle
            Toggle((sbyte)(direction ? 1 : -1));
        }
        wasInShadowPreviousFrame = isInShadow;
	}

    void Toggle(sbyte amount) {
        Node previous = null;
        Node next = null;
        // Only logs; the indexing below still runs.
        if (nodes.Length <= curChild) {
            Debug.Log("THIS SHOULD NEVER HAPPEN");
            Debug.Log("Array Length " + nodes.Length + ", " + curChild);
        }

        if (nodes[curChild].Length == 1) {
            previous = nodes[curChild][0].GetPreviousNode();
            next = nodes[curChild][0].GetNextNode();
        }

        transform.GetChild(curChild).gameObject.SetActive(false);

        // Ends of the range, with 3 children: at 2 stepping +1, Boomerangs flips direction and
        // goes to 1, while other behaviours wrap to 0. At 0 stepping −1, Boomerangs goes to 1 and
        // other behaviours go to 2.
        if (curChild == 0 && amount < 0) {
            if (behaviour ==  PortalMonolith.loopingBehavior.Boomerangs) {
                direction = true;
                curChild = (byte)(-amount);
            } else {
                curChild = (byte)(numChildren + amount);
            }
        } else if (curChild == numChildren - 1 && amount > 0) {
            if (behaviour == PortalMonolith.loopingBehavior.Boomerangs) {
                direction = false;
                curChild = (byte)(numChildren - 1 - amount);
            } else {
                curChild = (byte)(amount - 1);
            }
        } else {
            curChild = (byte)(curChild + amount);
        }
        transform.GetChild(curChild).gameObject.SetActive(true);

        // The new single node takes over the old node's next link, and the previous node, if any,
        // now points to it.
        if (nodes[curChild].Length == 1) {
            nodes[curChild][0].SetNextNode(next);
            if (previous) {
                previous.SetNextNode(nodes[curChild][0]);
            }
        }
    }
}
