/*
 * Shows or hides the first child as this object's position enters or leaves shadow from the listed
 * lights and blocking renderers, with enabledInShadow choosing which state shows it; the child is
 * only touched on the frame the shadow state changes.
 */
using UnityEngine;

public class ToggleChildEnabledOnShadow : MonoBehaviour {

	public WssLight[] wssLights;

	public GameObject[] blockers;
	public Renderer[] blockingRends;
	public bool enabledInShadow;

	private bool inShadow;
	private bool wasInShadow;

	private GameObject child;

	void Start () {
        Debug.LogError("ToggleChildEnabledOnShadow is DEPRECATED: " + this);
		child = this.transform.GetChild(0).gameObject;

		if (enabledInShadow) {
			child.SetActive(false);
		}
	}
	
	void Update () {
		inShadow = PortalMonolith.IsInShadow(this.gameObject.transform.position, wssLights, blockingRends, true, 0.7f, 0.7f);
		
		if (inShadow != wasInShadow) {
			if (enabledInShadow) {
				child.SetActive(inShadow);
			} else {
				child.SetActive(!inShadow);
			}
			wasInShadow = inShadow;
		}
	}
}
