/*
 * Switches between its child variants each time the object enters or leaves shadow, as reported by
 * PortalMonolith.IsInShadow for the listed lights and blocking renderers. Only one child is active
 * at a time: Toggle hides the current child and shows the next one in child order, wrapping
 * around. When the current and new variants each hold exactly one Node, the new node takes over
 * the old node's next link and becomes the previous node's successor. If the old variant held
 * several nodes, the new node's next link is set to null.
 */
using UnityEngine;

public class GhostMonolith : MonoBehaviour {
    public GameObject[] blockers;
    public Renderer[] blockingRends;
    public float height = (Mathf.Sqrt(2) / 2f);
    public GameObject[] lights;
    public WssLight[] wssLights;
    public float radius;

    private bool wasInShadow = false;
    private byte curChild = 0;

    private Node[][] nodes;

    void Start() {
        nodes = new Node[transform.childCount][];
        for (byte i = 0; i < transform.childCount; i++) {
            nodes[i] = transform.GetChild(i).GetComponentsInChildren<Node>();
        }
    }

    void Update () {
        bool isInShadow = PortalMonolith.IsInShadow(gameObject.transform.position, wssLights, blockingRends, true, radius, height);


        if (isInShadow != wasInShadow) {
            //Toggle
            Toggle();
        }
        wasInShadow = isInShadow;
    }

    void Toggle() {
        Node previous = null;
        Node next = null;
        if (nodes[curChild].Length == 1) {
            previous = nodes[curChild][0].GetPreviousNode();
            next = nodes[curChild][0].GetNextNode();
        }

        transform.GetChild(curChild).gameObject.SetActive(false);

        curChild = (byte)((curChild + 1) % transform.childCount);
        transform.GetChild(curChild).gameObject.SetActive(true);

        if (nodes[curChild].Length == 1) {
            nodes[curChild][0].SetNextNode(next);
            if (previous) {
                previous.SetNextNode(nodes[curChild][0]);
            }
        }
    }
}
