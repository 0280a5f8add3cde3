/*
 * Triggers the listed objects whenever this transform comes to rest on one of relativePositions
 * and, with untriggerOnLeaving, untriggers them when it moves off one. In local mode the entries
 * are compared with localPosition directly, since startingPos stays zero; in world mode they are
 * offsets from the world position at Awake. Approximate mode treats points within 0.1 units as
 * equal.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggerOnPosition : MonoBehaviour {
	static float VECTOR_SQR_MAG_APPROX = 0.01f;
	
	public List<Vector3> relativePositions;
	public GameObject[] objectsToTrigger;
	public bool approximate, includeCurrent = true, untriggerOnLeaving = true;
	public bool useLocal = true;
	private Triggerable[] triggerables;
	private Vector3 startingPos = Vector3.zero;
	private Vector3 curPos;
	
	void Awake() {
		if(useLocal) {
			curPos = transform.localPosition;
		} else {
			curPos = transform.position;
			startingPos = curPos;
		}
		
		if(includeCurrent) {
			// Adds the start itself as a target: a zero offset in world mode, or the current local
			// position in local mode.
			relativePositions.Add(curPos - startingPos);
		}
	}

	void Start() {
		triggerables = new Triggerable[objectsToTrigger.Length];
		for(byte i = 0; i < objectsToTrigger.Length; i++) {
			triggerables[i] = objectsToTrigger[i].GetComponent<Triggerable>();
		}
	}

	void Update () {
		if(approximate) {
			// Movement under 0.1 units is ignored and curPos is not updated, so small steps count
			// once they add up to 0.1 from the last recorded position.
			if((useLocal && Vector3.SqrMagnitude(transform.localPosition - curPos) > VECTOR_SQR_MAG_APPROX) || (!useLocal && Vector3.SqrMagnitude(transform.position - curPos) > VECTOR_SQR_MAG_APPROX)) {
				
				bool contained = false;
				for(byte i = 0; i < relativePositions.Count; i++) {
					// Checks the previous position, before curPos is refreshed below, to decide
					// whether leaving it should untrigger.
					contained = Vector3.SqrMagnitude(curPos - startingPos - relativePositions[i]) <= VECTOR_SQR_MAG_APPROX;
					if(contained) break;
				}
				
				if(untriggerOnLeaving && contained) {
					for(byte i = 0; i < triggerables.Length; i++) {
						triggerables[i].Untrigger(gameObject);
					}
				}
				
				if(useLocal) {
					curPos = transform.localPosition;
				} else {
					curPos = transform.position;
				}
				
				bool containsPosition = false;
				for(byte i = 0; i < relativePositions.Count; i++) {
					containsPosition = Vector3.SqrMagnitude(curPos - startingPos - relativePositions[i]) <= VECTOR_SQR_MAG_APPROX;
					if(containsPosition) break;
				}
				
				if(containsPosition) {
					for(byte i = 0; i < triggerables.Length; i++) {
						triggerables[i].Trigger(gameObject);
					}
				}
			}
		} else if((useLocal && transform.localPosition != curPos) || (!useLocal && transform.position != curPos)) {
			if(untriggerOnLeaving && relativePositions.Contains(curPos - startingPos)) {
				for(byte i = 0; i < triggerables.Length; i++) {
					triggerables[i].Untrigger(gameObject);
				}
			}
			
			if(useLocal) {
				curPos = transform.localPosition;
			} else {
				curPos = transform.position;
			}
			
			if(relativePositions.Contains(curPos - startingPos)) {
				for(byte i = 0; i < triggerables.Length; i++) {
					triggerables[i].Trigger(gameObject);
				}
			}
		}
	}
}
