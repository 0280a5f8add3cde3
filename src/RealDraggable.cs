/*
 * Makes its first child a draggable, shaking part whose Nodes move as a group, together with those
 * of followingObjects. StartClick, StartDrag, EndDrag and EndClick are protected entry points.
 * While held, the object is tinted, input is disabled and the drag triggerables fire. StartDrag
 * disconnects the Nodes and starts a looping sound, which Update fades and returns after the drag.
 * Update also projects the mouse onto dragPlane, restores the child's rest position and
 * recalculates edges, and pulses or grays the colours, each change faded by SetColorWithFade.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class RealDraggable : Shaker, Triggerable {
	public enum DraggableType{Normal, Floating, Rotate};

	protected const float MIN_DURING_VOLUME = 0.2f;
	protected const float MAX_VOL_CHANGE_PER_SEC = 2f;
	protected const byte COLOR_CHANGE_OFFSET = 1; //Previously checked for identiy, but with floats that is impossible within 1 second

	protected static float SQR_CLICK_DISTANCE = 0.05f;
	private static float MAX_COLOR_PULSE_TIMER = 1;

	public string grabSound;
	public string startDragSound;
	public string duringSound;
	public string releaseClickSound;
	public string releaseDragSound;


	//Defined shakeTimer, shakeRadius, and duringShakeRadius, in Editor

	public float shakeTimer = 0.5f;
	public float shakeRadius = 0.1f;
	public float duringShakeRadius = 0.02f;
	public float pitchVariance;


	public float duringSoundFadeTime = 1;
	public GameObject[] triggerOnDrag;

	public GameObject[] followingObjects; //Things that get dropped if you drop the plate
	public bool wobble;


	/// <summary>
	/// When false, nothing can be grabbed while the player stands on one of its nodes.
	/// </summary>
	public bool canMoveWithPlayer = true;
	public bool isDraggable = true;

	public Color pulseColor = Color.blue;
	public Color dragColor = Color.blue;
	public bool manualFade = true;
	public bool pulse = true;

	public Transform additionalNodesToClick; //Required for things that rotate after being picked up and clicked on again


	protected static float TIME_BEFORE_WOBBLE = 20;
	/// <summary>
	/// Length of each colour fade in seconds; setting colorChangeTimer to it starts a fade.
	/// </summary>
	protected static float COLOR_CHANGE_TIME = 1;

	//If the dragging one has its own prefab that is always equal as the child..
	protected GameObject objectToMove;


	//List of all the nodes that comprise just the moving section
	protected List<Node> nodes;

	protected bool dragging;
	protected bool locked = true; //If there has been no action, move as normal
	protected bool clickHolding;
	protected Vector3 clickStartLocation;
	protected Vector3 dragStartLocation;
	protected Vector3 clickPoint;

	protected List<Triggerable> dragTriggerables; //List of objects that need to be triggered to do something

	protected ColorChanger[] colorChangers;

	protected AudioSource duringSource;

	protected Plane dragPlane;


	protected RenderedObject[] renderedObjects;
	protected Color[] renderedObjectDefaultColors;
	protected Color[] colorChangeFactors;
	protected float colorPulseTimer;

	protected float duringSoundFadeOutTimer;
	protected float duringSoundVolume;

	protected List<Node> additionalNodes = new List<Node>(0);
	protected bool hasDragged;

	/// <summary>
	/// Counts down every frame and goes below zero; fades apply only while it is positive.
	/// </summary>
	protected float colorChangeTimer;

	protected bool shouldRecalcNodes;
	protected float maxDuringVolume;

	protected bool preventSounds;

	protected byte frameOffset;

	/// <summary>
	/// Caches the first child as the moving part and its local position as the rest position that
	/// Update restores; inactive Nodes are included.
	/// </summary>
	protected void Awake() {
		objectToMove = transform.GetChild (0).gameObject;
		nodes = new List<Node>(objectToMove.transform.GetComponentsInChildren<Node>(true));
		for (byte index = 0; index < followingObjects.Length; index++) {
			nodes.AddRange(followingObjects[index].GetComponentsInChildren<Node>(true));
		}

		myPos = objectToMove.transform.localPosition;
	}

	protected void Start() {
		dragTriggerables = new List<Triggerable>(triggerOnDrag.Length);
		for (byte index = 0; index < triggerOnDrag.Length; index++) {
			dragTriggerables.Add(triggerOnDrag [index].GetComponent<Triggerable>());
		}

		colorChangers = GetComponentsInChildren<ColorChanger> (true);

		renderedObjects = GetComponentsInChildren<RenderedObject>(true);
		renderedObjectDefaultColors = new Color[renderedObjects.Length];
		colorChangeFactors = new Color[renderedObjects.Length];
		for (byte i = 0; i < renderedObjects.Length; i++) {
			renderedObjectDefaultColors[i] = renderedObjects[i].GetColor();
			float gray = renderedObjectDefaultColors[i].grayscale;
			// Adding the full factor gives the midpoint of the grayscale and pulseColor. Example:
			// default red has grayscale about 0.3; with blue, the target is about (0.15, 0.15,
			// 0.65), so the factor is about (-0.85, 0.15, 0.65).
			colorChangeFactors[i] = (new Color(gray, gray, gray) + pulseColor)/2f - renderedObjectDefaultColors [i];
		}


		if (additionalNodesToClick) {
			additionalNodes = new List<Node> (additionalNodesToClick.GetComponentsInChildren<Node> ());
		}

		//Ensures things that need to are default locked
		if (!isDraggable) {
			colorChangeTimer = COLOR_CHANGE_TIME;
		}
	}

	protected void Update() {
		//It feels better to not always be draggable, but it is better to have fading be constant
		if (isDraggable && (canMoveWithPlayer || !nodes.Contains(Player.GetCurrentNode()))) {
			if (clickHolding) {
				if (dragging) {
					// The mouse ray is intersected with dragPlane to give clickPoint, and the
					// nodes are flagged so their edges are rebuilt below.
					Ray ray = Camera.main.ScreenPointToRay (Util.GetMousePosition ());
					float distance;
					dragPlane.Raycast (ray, out distance);
					clickPoint = ray.GetPoint (distance);

					shouldRecalcNodes = true;
				}

				for (byte i = 0; i < renderedObjects.Length; i++) {
					float gray = renderedObjectDefaultColors [i].grayscale;
					SetColorWithFade (renderedObjects [i], (new Color (gray, gray, gray) + dragColor) / 2.0f);
				}
			} else if (pulse) {
				// The timer grows about 1.57 per second and is used as radians, so one pulse takes
				// about 4 seconds; subtracting one whole period keeps the value small without
				// jumping the sine.
				colorPulseTimer += Time.deltaTime * Mathf.PI / 2 * MAX_COLOR_PULSE_TIMER;
				if (colorPulseTimer > 2 * Mathf.PI) {
					colorPulseTimer -= 2 * Mathf.PI;
				}
				for (byte i = 0; i < renderedObjects.Length; i++) {
					// Sin plus 0.5, clamped at 0 and divided by 1.5, gives a weight from 0 to 1:
					// the full tint at a sine of 1, and the default colour for the third of each
					// cycle where the sine is below -0.5.
					SetColorWithFade (renderedObjects [i], renderedObjectDefaultColors [i] + colorChangeFactors [i] * Mathf.Max(Mathf.Sin (colorPulseTimer) + 0.5f, 0)/1.5f);
				}
			}
		} else {
			for (byte i = 0; i < renderedObjects.Length; i++) {
				float gray = renderedObjectDefaultColors[i].grayscale/2f;
				SetColorWithFade (renderedObjects [i], new Color (gray, gray, gray), true);
			}
		}

		if (shouldRecalcNodes) {
			// The moving child goes back to its rest position before edges are recalculated;
			// DoUpdate runs after that.
			objectToMove.transform.localPosition = myPos;
			for (byte index = 0; index < nodes.Count; index++) {
				nodes [index].RecalculateEdges (true);
			}

			shouldRecalcNodes = false;
		}

		if (manualFade) {
			// After a drag, the during-sound fades linearly with its timer: a fade time of 1 and
			// volume 0.8 give 0.6 after 0.25 seconds. Once it stops or reaches 0, it is handed
			// back to SoundManager.
			if (duringSource && !dragging) {
				if (duringSource.isPlaying && duringSource.volume > 0) {
					duringSoundFadeOutTimer -= Time.deltaTime;
					duringSource.volume = duringSoundVolume * (duringSoundFadeOutTimer/duringSoundFadeTime);
				} else {
					SoundManager.ReturnAudioSource (duringSource);
					duringSource = null;
				}
			}
		}

		colorChangeTimer -= Time.deltaTime;

		DoUpdate (objectToMove, true);

		// Keeps the plane's normal but moves it to pass through the rest position in world space,
		// for the next frame's raycast.
		dragPlane.SetNormalAndPosition (dragPlane.normal, transform.position + myPos);
	}

	/// <summary>
	/// While colorChangeTimer is positive, the target is blended with the colour already set, with
	/// target weight (1 - timer)/1. Example: a timer of 0.75 gives 25% target and 75% current. The
	/// blends compound because the current colour was set last frame.
	/// </summary>
	private void SetColorWithFade(RenderedObject ro, Color c, bool isFadeToGray = false) {
		if (colorChangeTimer > 0) {
			c = c * (COLOR_CHANGE_TIME - colorChangeTimer) / COLOR_CHANGE_TIME + ro.GetColor() * colorChangeTimer / COLOR_CHANGE_TIME;
		}
		ro.SetColor (c);
	}


	/// <summary>
	/// Flips draggability and restarts the fade; disabling mid-drag ends the drag, which re-enables
	/// input.
	/// </summary>
	private void ToggleDraggable() {
		isDraggable = !isDraggable;
		colorChangeTimer = COLOR_CHANGE_TIME;
		if (!isDraggable && dragging) {
			if (dragging) {
				EndDrag ();
			} else if (clickHolding) {
				EndClick ();
			}
		}
	}

	/// <summary>
	/// Both trigger and untrigger flip the state, so each event toggles it.
	/// </summary>
	void Triggerable.Trigger(GameObject triggeredBy) {
		ToggleDraggable ();
	}

	void Triggerable.Untrigger(GameObject triggeredBy) {
		ToggleDraggable ();
	}


	protected void StartClick() {
		if (isDraggable && (canMoveWithPlayer || !nodes.Contains(Player.GetCurrentNode()))) {
			clickHolding = true;
			colorChangeTimer = COLOR_CHANGE_TIME;

			clickStartLocation = Util.GetMousePosition ();
			// Input stays disabled until EndClick or EndDrag turns it back on.
			GameController.SetInputDisabled(true);

			// Pitch is random between 1 - pitchVariance and 1 + pitchVariance.
			SoundManager.PlaySound (grabSound, -1, Random.Range (1 - pitchVariance, 1 + pitchVariance));
			for (byte i = 0; i < dragTriggerables.Count; i++) {
				dragTriggerables[i].Trigger (gameObject);
			}

			for (byte i = 0; i < colorChangers.Length; i++) {
				colorChangers [i].ChangeColorForward ();
			}
		}
	}







	/// <summary>
	/// Casts the mouse ray up to 50 units and activates one ClickDetector. A hit on one of this
	/// object's nodes is taken at once; one on additionalNodes is kept only as a fallback until
	/// then. Returns whether a detector was activated.
	/// </summary>
	protected bool HandleClick() {
		RaycastHit[] hits;
		Vector3 mousePos = Util.GetMousePosition ();

		Ray ray = Camera.main.ScreenPointToRay (mousePos);
		hits = Physics.RaycastAll (ray, 50);

		ClickDetector found = null;
		for (byte i = 0; i < hits.Length; i++) {
			ClickDetector detector = hits [i].collider.transform.GetComponent<ClickDetector> ();
			if (detector) {
				if (nodes.Contains (detector.GetNode ())) {
					found = detector;
					break;
				} else if (found == null && additionalNodes.Contains(detector.GetNode())) {
					found = detector;
				}
			}
		}

		if(found) {
			found.Activate ();
			return true;
		}
		return false;
	}

	/// <summary>
	/// The release effects run only if a click was held, but HandleClick runs in every case, so the
	/// result reports whether a node was clicked.
	/// </summary>
	protected bool EndClick() {
		if (clickHolding) {
			clickHolding = false;
			colorChangeTimer = COLOR_CHANGE_TIME;
			GameController.SetInputDisabled(false);

			SoundManager.PlaySound (releaseClickSound);

			for (byte i = 0; i < dragTriggerables.Count; i++) {
				dragTriggerables[i].Untrigger (gameObject);
			}

			for (byte i = 0; i < colorChangers.Length; i++) {
				colorChangers [i].ChangeColorBackward ();
			}
		}

		return HandleClick ();
	}

	/// <summary>
	/// Marks the object as moved, disconnects its nodes as a group, and starts the shake and the
	/// looping during-sound. That sound's starting volume becomes the fade-out level.
	/// </summary>
	protected void StartDrag() {
		dragging = true;
		locked = false;

		dragStartLocation = Util.GetMousePosition ();
		hasDragged = true;

		if (!preventSounds) {
			SoundManager.PlaySound (startDragSound, -1, Random.Range (1 - pitchVariance, 1 + pitchVariance));
		}
		Node.DisconnectGroup(nodes);
		StartShake (shakeTimer, shakeRadius);
		SetAmbientShake (duringShakeRadius);

		if (!preventSounds) {
			// A source still fading out from the last drag is handed back first.
			SoundManager.ReturnAudioSource (duringSource);
			duringSource = SoundManager.GetAudioSource (duringSound);
			if (duringSource) {
				duringSource.loop = true;
				duringSource.Play ();

				maxDuringVolume = duringSource.volume;
				duringSoundFadeOutTimer = duringSoundFadeTime;
				duringSoundVolume = duringSource.volume;
			}
		}
	}

	/// <summary>
	/// Clearing dragging lets Update fade the during-sound, and turning off loop lets it end. The
	/// release click plays even when preventSounds is set.
	/// </summary>
	protected virtual void EndDrag() {
		clickHolding = false;
		dragging = false;
		colorChangeTimer = COLOR_CHANGE_TIME;
		GameController.SetInputDisabled(false);
		StartShake (shakeTimer, shakeRadius);
		SetAmbientShake (0);

		if (!preventSounds) {
			SoundManager.PlaySound (releaseDragSound);
		}

		SoundManager.PlaySound (releaseClickSound);

		if (duringSource) {
			duringSource.loop = false;
		}

		for (byte i = 0; i < dragTriggerables.Count; i++) {
			dragTriggerables[i].Untrigger (gameObject);
		}

		for (byte i = 0; i < colorChangers.Length; i++) {
			colorChangers [i].ChangeColorBackward ();
		}
	}
}
