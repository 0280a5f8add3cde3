/*
 * Acts as a button: a Trigger call plays press feedback and then fires every listed Triggerable,
 * either at once, after delay seconds counted down in Update, or every repeatTimer seconds while
 * toggled on. DoTrigger does the firing, level ending and lantern tuning; Triggerable.Trigger
 * decides when it runs and handles visuals, sound and player pause. Untrigger plays release
 * feedback for multi-use buttons and, when untrigger is set, forwards Untrigger to the same
 * targets. Without triggersMultiple, targets fire only once unless level end or repeat is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class Trigger : MonoBehaviour, Triggerable {

	const string BUTTON_PRESS_SOUND = "ButtonPress";
	const string BUTTON_RELEASE_SOUND = "ButtonRelease";
	
	public bool triggerLevelEnd;
	public float lightGrowTime;
	public float playerPauseTime;
	public string buttonPressSound = BUTTON_PRESS_SOUND;
	public string buttonReleaseSound = BUTTON_RELEASE_SOUND;
	public AudioUtil.SpatialProfile spatialProfile = new AudioUtil.SpatialProfile(0.5f, AudioUtil.DEFAULT_MIN_DISTANCE, AudioUtil.DEFAULT_MAX_DISTANCE, AudioRolloffMode.Logarithmic);
	
	public List<GameObject> triggeredObjects;
	public GameObject buttonAnimation;
	public bool untrigger;
	public bool triggersMultiple;
	public bool disablePortalMonoliths;
	
	public float delay;
	public float repeatTimer;
	/// <summary>
	/// Seconds left until Update calls DoTrigger; zero or less means nothing is pending.
	/// </summary>
	private float timer;
	
	private bool triggeredOnce;
	private bool untriggeredOnce;
	
	private bool canTrigger;
	
	//Should be initialized reference
	private Triggerable buttonAnimationTrigger;
	private RenderedObject buttonRenderedObject;
	
	private List<Triggerable> triggerables;
	
	private GameObject triggeredBy;
	
	/// <summary>
	/// True while a repeating button is switched on; each accepted press flips it.
	/// </summary>
	private bool repeatableIsTriggered;
	void Start () {
		triggerables = new List<Triggerable>(triggeredObjects.Count);
		for(byte i = 0; i < triggeredObjects.Count; i++) {
			triggerables.Add(triggeredObjects[i].GetComponent<Triggerable>());
		}
		
		if(buttonAnimation) {
			buttonAnimationTrigger = buttonAnimation.GetComponent<Triggerable>();
			
			buttonRenderedObject = buttonAnimation.GetComponent<RenderedObject>();
			
			//If top level object is not RenderedObject, recursively look downwards until we find a RenderedObject
			if(!buttonRenderedObject) buttonRenderedObject = buttonAnimation.GetComponentInChildren<RenderedObject>();
		}
	}
	
	public bool CanTrigger() {
		return !triggeredOnce || triggersMultiple;
	}
	
	void OnDisable() {
		// Disabling cancels any pending delayed or repeated firing.
		timer = 0;
	}
	
	void Update() {
		if(timer > 0) {
			timer -= Time.deltaTime;
			if(timer <= 0) {
				DoTrigger(triggeredBy);
			}
		}
	}
	
	void DoTrigger(GameObject triggeredBy) {
		
		// Level-end and repeating triggers may fire again even after triggeredOnce is set.
		if(!triggeredOnce || triggersMultiple || triggerLevelEnd || repeatTimer > 0) {
			// A level-end trigger ignores anything but the player, so no targets fire and the
			// repeat is not re-armed.
			if(triggerLevelEnd && triggeredBy != Player.GetPlayer().gameObject) {
				return;
			}
			
			if(disablePortalMonoliths) {
				GameController.SetMonolithDisabledFrameCount(1);
			}
			
			triggeredOnce = true;
			
			for(int i = 0; i < triggerables.Count; i++) {
				if(triggerables[i] != null) triggerables[i].Trigger(triggeredBy);
			}
			
			if(triggerLevelEnd && triggeredBy == Player.GetPlayer().gameObject) {
				GameController.EndLevel();
			}
			
			if(lightGrowTime > 0) {
				Player.StartLanternTuning(lightGrowTime);
			}
		}
		
		// Re-arms the countdown so Update fires again; with repeatTimer 2, a press fires now and
		// then every 2 seconds until the next press turns it off.
		if(repeatTimer > 0 && repeatableIsTriggered) {
			timer = repeatTimer;
		}
	}

	void Triggerable.Trigger(GameObject triggeredBy) {
		// Calls arriving while a delay is pending are dropped, not queued; a running repeat takes
		// the press that toggles it off.
		if(timer > 0 && !(repeatableIsTriggered && CanTrigger())) return;
		
		// Starts the delay countdown; on a repeating press this is overwritten by the repeat
		// interval inside DoTrigger, or cleared when the press turns the repeat off.
		timer = delay;
		
		this.triggeredBy = triggeredBy;
		
		if(!triggeredOnce || triggersMultiple) {
			
			if(buttonAnimationTrigger != null) {
				buttonAnimationTrigger.Trigger(triggeredBy);
				
				//Set button color to grayscale, to remove color so players know it's been triggered
				if(!triggersMultiple && buttonRenderedObject) {
					// Color.grayscale weights the channels by luminance, so pure red gives about
					// 0.30 and the button becomes about 0.15 gray.
					float grayColor = buttonRenderedObject.GetColor().grayscale/2;
					buttonRenderedObject.SetColor(new Color(grayColor, grayColor, grayColor));
				}
			}
			
			//Play button press sound
			if(buttonPressSound != string.Empty) {
				UnityEngine.Debug.Log("Triggerable.trigger " + triggeredBy);
				SoundManager.PlaySoundAt(buttonPressSound, triggeredBy.transform.position, spatialProfile.spatialBlend, -1, 1f, 0, spatialProfile.minDistance, spatialProfile.maxDistance, spatialProfile.rolloff);
			}
			
			//Trigger on the first wave to arrive at the trigger
			if(delay == 0 && repeatTimer == 0) {
				// With a delay the firing is left to Update; with a repeat it is handled just
				// below.
				DoTrigger(triggeredBy);
			}
			
			if(repeatTimer > 0) {
				repeatableIsTriggered = !repeatableIsTriggered;
				
				if(repeatableIsTriggered) {
					DoTrigger(triggeredBy);
				} else {
					timer = 0;
				}
			}

			if(playerPauseTime > 0){
				GameController.DisablePlayer(playerPauseTime);
				Player.GetCurrentNode().SetNextNode(null);
				ClickDetector.ResetFinalTargetNode();
			}
		}
	}

	void Triggerable.Untrigger(GameObject triggeredBy) {
		if(triggersMultiple) {
			if(buttonAnimationTrigger != null) {
				buttonAnimationTrigger.Untrigger(triggeredBy);
			}
			
			//Play button release sound
			if(buttonReleaseSound != string.Empty) {
				UnityEngine.Debug.Log("Triggerable.trigger " + triggeredBy);
				SoundManager.PlaySoundAt(buttonReleaseSound, triggeredBy.transform.position, spatialProfile.spatialBlend, -1, 1f, 0, spatialProfile.minDistance, spatialProfile.maxDistance, spatialProfile.rolloff);
			}
		}
		
		if(untrigger) {
			if(!untriggeredOnce || triggersMultiple) {
				
				untriggeredOnce = true;
				
				for(byte i = 0; i < triggerables.Count; i++) {
					if(triggerables[i] != null) triggerables[i].Untrigger(triggeredBy);
				}
				if(playerPauseTime > 0){
					GameController.DisablePlayer(playerPauseTime);
					Player.GetCurrentNode().SetNextNode(null);
					ClickDetector.ResetFinalTargetNode();
				}
			}
		}
	}
}
