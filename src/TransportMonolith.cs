/*
 * When this object stands in shadow, looks for one light and one blocking renderer that together
 * cast that shadow and whose paired target has a free node at exactly this position, then
 * reparents the transported transform under that target. blockingRends[j] is paired with
 * targets[j] through nodesInTargetWorlds[j], so the two arrays must line up index for index. If
 * the transported object is draggable, its old node is emptied and its edges are rebuilt before
 * the draggable is told the node was removed.
 */
using UnityEngine;
using System.Collections.Generic;

public class TransportMonolith : MonoBehaviour {

	public GameObject[] blockers;
	public Renderer[] blockingRends;
	public WssLight[] wssLights;

	public Transform[] targets;
	public Transform transformToTransport;

	/// <summary>
	/// One-element arrays reused each frame to test a single light against a single blocker without
	/// allocating.
	/// </summary>
	private Renderer[] tempBlockingRends = new Renderer[1];
	private WssLight[] tempWssLights = new WssLight[1];
	private Node[][] nodesInTargetWorlds;

	private RealNormalDraggable parentDraggable;

	private List<WssLight> possibleLights;

	void Awake() {
		if (!transformToTransport) {
			transformToTransport = this.transform;
		}

		possibleLights = new List<WssLight>(wssLights.Length);
	}

	void Start () {
		nodesInTargetWorlds = new Node[targets.Length][];
		for (byte i = 0; i < targets.Length; i++) {
			nodesInTargetWorlds[i] = targets[i].GetComponentsInChildren<Node>(true);
		}

		parentDraggable = transformToTransport.GetComponent<RealNormalDraggable>();
	}
	
	void Update () {
		if (PortalMonolith.IsInShadow(this.gameObject.transform.position, wssLights, blockingRends, true, 0.7f, 0.7f)) {
			bool finished = false;
			for (byte i = 0; i < wssLights.Length; i++) {
				if (wssLights[i].isActiveAndEnabled && wssLights[i].range >= Vector3.Distance(this.transform.position, wssLights[i].transform.position)) {
					for (byte j = 0; j < blockingRends.Length; j++) {
						if (blockingRends[j].gameObject.activeInHierarchy) {
							bool open = false;
							for (byte k = 0; k < nodesInTargetWorlds[j].Length; k++) {
								// A node counts as open only if it is unoccupied and its position
								// equals this object's position exactly.
								open = !nodesInTargetWorlds[j][k].GetOccupiedBy() && nodesInTargetWorlds[j][k].GetPosition() == this.transform.position;

								if (open) {
									break;
								}
							}

							tempWssLights[0] = wssLights[i];
							tempBlockingRends[0] = blockingRends[j];
							
							if (open && PortalMonolith.IsInShadow(this.gameObject.transform.position, tempWssLights, tempBlockingRends, true, 0.7f, 0.7f)) {
								transformToTransport.parent = targets[j];

								if (parentDraggable) {
									Node node = parentDraggable.GetNode();
									node.SetOccupiedBy(null);
									node.RecalculateEdges(true);
									parentDraggable.NodeRemoved();
								}

								finished = true;
								break;
							}
						}
					}

					if (finished) {
						break;
					}
				}
			}
		}
	}
}
