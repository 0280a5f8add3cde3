using UnityEngine;

public class TriggerOnShadow : MonoBehaviour {
	public WssLight[] wssLights;
	public Renderer[] blockingRends;
	
	public GameObject[] toTrigger;
	
	//If non-zero, send this message to another set of objects when this object is lit_
	public GameObject[] triggerOnLight;
	
	private Triggerable[] shadowTriggerables;
	private Triggerable[] lightTriggerables;
	
	private bool inShadow;
	private bool wasInShadow;
	private bool inited;
	
	void Start () {
		shadowTriggerables = new Triggerable[toTrigger.Length];
		for(byte i = 0; i < toTrigger.Length; i++) {
			shadowTriggerables[i] = toTrigger[i].GetComponent<Triggerable>();
		}
		
		lightTriggerables = new Triggerable[triggerOnLight.Length];
		for(byte i = 0; i < triggerOnLight.Length; i++)
			lightTriggerables[i] = triggerOnLight[i].GetComponent<Triggerable>();
	}
	
	void Update () {
		
		inShadow = PortalMonolith.IsInShadow(this.gameObject.transform.position, wssLights, blockingRends, true, 0.7f, 0.7f);
		
		//Only trigger/untrigger if we've already initialized
		if(inited && inShadow != wasInShadow) {
			if(inShadow) {
				for(byte i = 0; i < shadowTriggerables.Length; i++) {
					shadowTriggerables[i].Trigger(gameObject);
				}
			} else {
				for(byte i = 0; i < lightTriggerables.Length; i++) {
					lightTriggerables[i].Trigger(gameObject);
				}
			}
		}
		
		//If we're not initialized, we should be after the first update;
		inited = true;
		
		wasInShadow = inShadow;
	}
}
