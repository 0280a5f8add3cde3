/*
 * Each frame tests for a path between two nodes, or from the player to the first node when the
 * second is unset, triggering the listed objects when it connects and untriggering them when it
 * breaks.
 */
using UnityEngine;

public class TriggerOnPathComplete : MonoBehaviour {
	
	public GameObject[] triggeredObjects;
	public Node firstNode;
	public Node secondNode;
	private Triggerable[] triggerables;
	private bool wasConnected;
	
	void Start () {
		triggerables = new Triggerable[triggeredObjects.Length];
		for(byte i = 0; i < triggerables.Length; i++) {
			triggerables[i] = triggeredObjects[i].GetComponent<Triggerable>();
		}
	}
	
	void Update () {
		// With no first node the state stays as it was, so nothing fires.
		bool isConnected = wasConnected;
		
		if(firstNode && secondNode) {
			isConnected = Node.TestPathTo(firstNode, secondNode);
		} else if(firstNode) {
			isConnected = Node.PlayerTestPathTo(firstNode);
		}
		
		if(firstNode && wasConnected != isConnected) {
				
			if(isConnected) {
				for(byte i = 0; i < triggerables.Length; i++) {
					triggerables[i].Trigger(gameObject);
				}
			} else {
				for(byte i = 0; i < triggerables.Length; i++) {
					triggerables[i].Untrigger(gameObject);
				}
			}
			
			wasConnected = isConnected;
		}
	}
}
