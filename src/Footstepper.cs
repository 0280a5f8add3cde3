/*
 * Plays a footstep for the terrain of the node the parent NodeOccupier stands on, placed just
 * ahead of and beside this transform.
 */
using UnityEngine;

public class Footstepper : MonoBehaviour {

    private NodeOccupier parent;
    private Node currentNode;
    public float spatialBlend = 1f;
    public float minDistance = .5f;
    public float maxDistance = 3f;
    public AudioRolloffMode rollof;
    private float distanceForward = .11f;
    private float distanceSideways = .1f;

    // Use this for initialization
    void Start () {
        parent = transform.GetComponentInParent<NodeOccupier>();
    }

    public void DoFootstep(float isRight) {
        currentNode = parent.GetNode();
        // An isRight of 1 puts the step 0.1 to the right and 0 puts it 0.1 to the left, both 0.11
        // forward in this transform's local space.
        TerrainManager.DoFootstep(currentNode.terrain, transform.position + transform.rotation * ( new Vector3((2f * isRight - 1f) * distanceSideways, 0f, distanceForward) ), transform.rotation * Quaternion.Euler(0f, 90f, 0f), currentNode.transform, spatialBlend, -1f, minDistance, maxDistance, rollof);
    }
}
