/*
 * Triggers the listed objects when this component is enabled and untriggers them when it is
 * disabled, or the reverse with invert; each direction can be switched off.
 */
using UnityEngine;

public class TriggerOnAwake : MonoBehaviour {
	
	public GameObject[] triggeredObjects;
	public bool triggerOnEnable = true;
	public bool unTriggerOnDisable = true;
	public bool invert;
	
	private Triggerable[] triggerables;
	private bool inited;



	void OnEnable() {
		if(triggerOnEnable) {
			Init();
			if(invert) {
				UntriggerAll();
			} else {
				TriggerAll();
			}
		}
	}
	
	void OnDisable() {
		if(unTriggerOnDisable) {
			Init();
			if(invert) {
				TriggerAll();
			} else {
				UntriggerAll();
			}
		}
	}

	/// <summary>
	/// Lookup is lazy because OnEnable runs before Start, and runs once so later enable and disable
	/// cycles reuse the same list.
	/// </summary>
	void Init() {
		if(!inited) {
			inited = true;

			triggerables = new Triggerable[triggeredObjects.Length];
			for(byte i = 0; i < triggeredObjects.Length; i++) {
				triggerables[i] = triggeredObjects[i].GetComponent<Triggerable>();
			}
		}
	}
	
	void TriggerAll() {
		for(byte i = 0; i < triggerables.Length; i++) {
			if(triggerables[i] != null) {
				triggerables[i].Trigger(gameObject);
			}
		}
	}
	
	void UntriggerAll() {
		for(byte i = 0; i < triggerables.Length; i++) {
			if(triggerables[i] != null) {
				triggerables[i].Untrigger(gameObject);
			}
		}
	}
}
