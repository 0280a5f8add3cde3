/*
 * Polls a node each frame and triggers the listed objects on the frame it becomes occupied by the
 * given occupier, untriggering them on the frame that stops; without triggersMultiple only the
 * first occupation triggers.
 */
using UnityEngine;

public class TriggerOnOccupy : MonoBehaviour {
	
	public GameObject[] triggeredObjects;
	public Node node;
	public GameObject occupier;
	public bool untriggers = true;
	
	public bool triggersMultiple = true;
	private Triggerable[] triggerables;
	private bool wasOccupiedBy;
	private bool hasTriggered;
	
	void Start () {
		triggerables = new Triggerable[triggeredObjects.Length];
		for(byte i = 0; i < triggerables.Length; i++) {
			triggerables[i] = triggeredObjects[i].GetComponent<Triggerable>();
		}
	}
	
	void Update () {
		bool isOccupiedBy = node.GetOccupiedBy() == occupier;
		
		if((triggersMultiple || !hasTriggered) && isOccupiedBy && !wasOccupiedBy) {
			for(byte i = 0; i < triggerables.Length; i++) {
				triggerables[i].Trigger(gameObject);
			}
			
			hasTriggered = true;
		} else if(untriggers && !isOccupiedBy && wasOccupiedBy) {
			for(byte i = 0; i < triggerables.Length; i++) {
				triggerables[i].Untrigger(gameObject);
			}
		}
		
		wasOccupiedBy = isOccupiedBy;
	}
}
