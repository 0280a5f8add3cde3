/*
 * Performs one action chosen by behavior when triggered or untriggered: toggling itself or its
 * children, driving a blend shape, playing an animation or sound, forwarding to other
 * Triggerables, advancing level progress, cycling node terrain or turning the player. Trigger and
 * Untrigger count calls modulo modularity, then call Activate at once or set delayTimer for Update
 * to count down. isUntriggering tells Activate the direction, and Activate starts durationTimer,
 * which Update uses to animate blend shapes over transitionTime.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TriggeredObject : MonoBehaviour, Triggerable {
	
	public enum triggerBehavior{ToggleEnabled, ToggleChild, BlendShape, Animation, TriggerChildren, PlaySound, LevelProgress, TriggerOthers, ChangeNodeTerrain, PlayerLookAt, AnimatorTrigger}
	
	public triggerBehavior behavior;
	public string animationName;
	public Animator animator;
	
	public string soundName;
	
	/// <summary>
	/// count advances on each call and the action happens only when it wraps, so with modularity 3
	/// every third Trigger activates.
	/// </summary>
	public byte count, modularity = 1;
	
	public float delay, transitionTime = 1;
	
	public int maxBlendValue = 100;
	public bool triggersMultiple = true;
	public bool untriggers = true;
	public bool onlyUntriggers;
	public bool loopChildren = true;
	public bool delayOnUntrigger = true;
	public bool resetOnTrigger, onlyTriggerWhenActive, triggerOthersInvert;
	
	public GameObject[] objectsToTrigger;
	
	//Behavior options
	public Node[] nodesToChange;
	public List<string> terrains;

	public Transform transformToLookAt;
	
	private bool inited;
	
	private bool isUntriggering;
	
	/// <summary>
	/// Direction of the next blend transition; Activate flips it before use unless resetOnTrigger
	/// forces an increase from zero.
	/// </summary>
	private bool blendIncreasing = true;
	
	private byte curChild;
	private float durationTimer;
	private float delayTimer;
	
	private SkinnedMeshRenderer[] meshRenderers;
	private int startValue;
	
	//Triggerable child objects
	private Triggerable[] childTriggerables;

	//Triggerable objects in array
	private Triggerable[] triggerables;
	
	private bool triggeredOnce;
	
	//Terrain data
	private int terrainIdx;
	
	void Awake() {
		
	}
	
	void Start() {
		if(!inited) {
		   Init();
		}
	}
	
	void OnEnable() {
		if(!inited) {
		   Init();
		}
	}
	
	void Init() {
		inited = true;
		
		meshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>(true);
		
		// A first weight of zero starts this false, so the first Activate flips it to true and
		// raises the weight toward maxBlendValue.
		if(meshRenderers.Length > 0 && meshRenderers[0].GetBlendShapeWeight(0) == 0) {
			blendIncreasing = false;
		}
		
		if(!animator && behavior == triggerBehavior.Animation) {
			animator = GetComponentInChildren<Animator>();
		}
		
		if(behavior == triggerBehavior.TriggerChildren) {
			// This search also returns this object's own Triggerable components, which Activate
			// skips.
			childTriggerables = GetComponentsInChildren<Triggerable>();
		}
		
		triggerables = new Triggerable[objectsToTrigger.Length];
		for(byte i = 0; i < objectsToTrigger.Length; i++) {
			triggerables[i] = objectsToTrigger[i].GetComponent<Triggerable>();
		}
		
		if(behavior == triggerBehavior.ChangeNodeTerrain && nodesToChange.Length > 0) {
			// Puts the nodes' current terrain first, so index 0 restores the original terrain when
			// cycling wraps around.
			terrains.Insert(0, nodesToChange[0].terrain);
		}
	}
	
	void Update() {
		if(delayTimer > 0) {
			delayTimer -= Time.deltaTime;
			if(delayTimer <= 0) {
				Activate();
			}
		} else if(durationTimer > 0) {
			durationTimer -= Time.deltaTime;
			switch(behavior) {
			case triggerBehavior.BlendShape:
				//Time.deltaTime subtracted from duration timer earlier this frame
				//Divide by transitionTime to get a value from 0 (beginning of the transition) to 1 (end of the transition)
				float lerpAmount = durationTimer/transitionTime;
				if(blendIncreasing) {
					// lerpAmount falls from 1 to 0, so the weight moves from startValue to the
					// target; with startValue 0, maxBlendValue 100 and a quarter of transitionTime
					// left it is 75. Mathf.Lerp clamps the last negative value so the weight lands
					// on the target.
					float blendValue = Mathf.Lerp(maxBlendValue, startValue, lerpAmount);
					for(byte i = 0; i < meshRenderers.Length; i++) {
						meshRenderers[i].SetBlendShapeWeight(0, blendValue);
					}
				} else {
					float blendValue = Mathf.Lerp(0, startValue, lerpAmount);
					for(byte i = 0; i < meshRenderers.Length; i++) {
						meshRenderers[i].SetBlendShapeWeight(0, blendValue);
					}
				}
				break;
			default:
				break;
			}
		}
	}
	
	void Activate() {
		// Init is repeated here because a call may arrive before this object has ever been
		// enabled.
		if(!inited) {
			Init();
		}
		
		if(onlyTriggerWhenActive && !gameObject.activeInHierarchy) {
			return;
		}
		
		durationTimer = transitionTime;
		switch(behavior) {
		case triggerBehavior.ToggleEnabled:
			gameObject.SetActive(!gameObject.activeSelf);
			break;
		case triggerBehavior.ToggleChild:
		
			transform.GetChild(curChild).gameObject.SetActive(false);
		
			curChild++;
			if(curChild >= transform.childCount && loopChildren) {
				curChild = 0;
			}
			
			transform.GetChild(curChild).gameObject.SetActive(true);
			
			break;
		case triggerBehavior.BlendShape:
			
			//If this has no blend shapes (eg, only particles), exit
			if(meshRenderers == null) return;
			
			if(resetOnTrigger) {
				startValue = 0;
				blendIncreasing = true;
			} else {
				blendIncreasing = !blendIncreasing;
				
				if(meshRenderers.Length > 0) {
					startValue = (int)meshRenderers[0].GetBlendShapeWeight(0);
				} else {
					startValue = 0;
				}
			}
			break;
		case triggerBehavior.Animation:
			animator.Play(animationName);
			break;
		case TriggeredObject.triggerBehavior.AnimatorTrigger:
			animator.ResetTrigger(animationName);
			animator.SetTrigger(animationName);
			break;
		case triggerBehavior.PlaySound:
			SoundManager.PlaySound(soundName, -1, 1f, 0);
			break;
		case triggerBehavior.TriggerChildren:
			if(childTriggerables != null) {
				if(isUntriggering) {
					for(byte i = 0; i < childTriggerables.Length; i++) {
						if(childTriggerables[i] != this && childTriggerables[i] != null && this != null)
							childTriggerables[i].Untrigger(gameObject);
					}
				} else {
					for(byte i = 0; i < childTriggerables.Length; i++) {
						if(childTriggerables[i] != this && childTriggerables[i] != null && this != null)
							childTriggerables[i].Trigger(gameObject);
					}
				}
			}
			break;
		case triggerBehavior.TriggerOthers:
			if((isUntriggering && !triggerOthersInvert) || (!isUntriggering && triggerOthersInvert)) {
				for(byte i = 0; i < triggerables.Length; i++) {
					triggerables[i].Untrigger(gameObject);
				}
			}
			else {
				for(byte i = 0; i < triggerables.Length; i++) {
					triggerables[i].Trigger(gameObject);
				}
			}
			break;
		case triggerBehavior.LevelProgress:
			if(isUntriggering) {
				MusicManager.UnSolve();
			} else {
				MusicManager.Solve();
			}
			break;
		case triggerBehavior.ChangeNodeTerrain:
			if(isUntriggering) {
				// Untrigger steps back through terrains and Trigger steps forward, both wrapping;
				// with [original, B, C], three triggers go B, C, original, and an untrigger from
				// original goes to C.
				terrainIdx--;
				if(terrainIdx < 0) {
					terrainIdx = terrains.Count - 1;
				}
			} else {
				terrainIdx++;
				if(terrainIdx >= terrains.Count) {
					terrainIdx = 0;
				}
			}
			
			for(byte i = 0; i < nodesToChange.Length; i++) {
				nodesToChange[i].SetTerrain(terrains[terrainIdx]);
			}
			break;
		case triggerBehavior.PlayerLookAt:		
			Player.LookAt(transformToLookAt.position);
			break;
		}
	}
	
	void Triggerable.Trigger(GameObject triggeredBy) {
		
		if((triggeredOnce && !triggersMultiple) || 
			(onlyTriggerWhenActive && !gameObject.activeInHierarchy) ||
			onlyUntriggers) {
			return;
		}
		
		// With the default modularity 1 the count stays 0 and every accepted call activates.
		count = (byte)((count + 1) % modularity);
		if(count == 0) {
			// Set only when the count wraps, so a single-use object still accepts calls until its
			// first activation.
			triggeredOnce = true;
			
			isUntriggering = false;
			if(delay == 0) {
				Activate();
			} else {
				delayTimer = delay;
			}
		}
	}
		
	void Triggerable.Untrigger(GameObject triggeredBy) {
		
		if(onlyTriggerWhenActive && !gameObject.activeInHierarchy) {
			return;
		}
		
		if(untriggers) {
			
			// Steps the count back and activates when it wraps below zero; with modularity 3 and
			// count 0, one Untrigger gives 2 and activates, and a Trigger then brings it back to 0
			// and activates again.
			count = (byte)((count - 1 + modularity) % modularity);
			
			if(count == modularity - 1) {
				
				isUntriggering = true;
				// delayOnUntrigger false makes untriggering immediate even when delay is set.
				if(delay == 0 || !delayOnUntrigger) {
					Activate();
				} else {
					delayTimer = delay;
				}
			}
		}
	}
}
