/*
 * Hides the grid node under this object, found from its position rounded to whole units, and as
 * the object moves it re-enables the node it left and hides the new one.
 */
using UnityEngine;

public class DisableMyNode : MonoBehaviour {

    Node myNode;
    Vector3 roundedPos;
    
    // Use this for initialization
    void Start () {
        // A position of (2.4, 0, -1.6) looks up the node at (2, 0, -2).
        roundedPos = new Vector3(Mathf.Round(transform.position.x), Mathf.Round(transform.position.y), Mathf.Round(transform.position.z));
        myNode = Node.GetNodeAt(roundedPos, 0);
        if (myNode) {
            myNode.gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update () {
        roundedPos = new Vector3(Mathf.Round(transform.position.x), Mathf.Round(transform.position.y), Mathf.Round(transform.position.z));
        if (myNode != Node.GetNodeAt(roundedPos, 0)) {
            if (myNode) {
                myNode.gameObject.SetActive(true);
            }
            myNode = Node.GetNodeAt(roundedPos, 0);
            if (myNode) {
                myNode.gameObject.SetActive(false);
            }
        }
    }
}
