/*
 * Runs a level's timed cutscene. Each unpaused frame it advances a clock, fires every Moment whose
 * time has passed, and after cutsceneDuration fades every WssLight's range and intensity to zero
 * over fadeOutTime before ending the level. Awake sets a static instance, and static methods such
 * as SetPaused, SkipCutscene and SetAudioSource reach the scene through it. Start pauses at once,
 * so the clock stays at zero until SetPaused(false) is called. EndLevel tells each manager the
 * level is ending, then loads the target scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;

public class CutsceneManager : MonoBehaviour
{
	public GameObject models;
	public float cutsceneDuration, fadeOutTime;
	public WssLight[] allWssLights;
	public ParticleSystem[] allPFXs;
	public string[] disabledStreams;
	public bool isLastLevelOfWorld = true;
	public AudioMixerSnapshot levelSnapshot;
	public float editorSpeed = 1f;
	public float transitionInTime = 0.7f;

	private Animator[] animators;
	private bool paused = false;
	private float timeSinceLevelLoad;
	private AudioSource audioSource;
	private bool audioSourceStarted = false;
	private float[] lightRanges = new float[0];
	private float[] lightIntensities = new float[0];
	private static CutsceneManager _instance;

	/// <summary>
	/// Moments are checked in array order each frame; isFresh starts true and is cleared when the
	/// moment fires, so each one fires at most once per load.
	/// </summary>
	public Moment[] CutsceneMoments = new Moment[0];

	[System.Serializable]
	public class Moment {
		public string title;
		public float time;
		public GameObject theObject;
		public float value;
		public Material material;
		public string text;
		public CutsceneAction action;
		public bool isFresh;

		public Moment() {
			this.title = "Blank";
			this.time = 0.0f;
			this.theObject = null;
			this.value = 0f;
			this.text = string.Empty;
			this.isFresh = true;
		}
	}

	public enum CutsceneAction {
		GO_TURN_OFF,
		GO_TURN_ON,
		LIGHT_RESIZE,
		MATERIAL_CHANGE,
		PLAY_SOUND,
		TRIGGER
	};

	void Awake() {
		_instance = this;
		// Animators under models are cached so SetPaused can set their speed to 0 or 1; models
		// must be assigned.
		animators = models.GetComponentsInChildren<Animator>();

		GlobalController.HandleLevelStart();
	}

	void Start() {
		SetPaused();
		uiController.ShowTitleCard(SceneManager.GetActiveScene().buildIndex);

		if (levelSnapshot) {
			levelSnapshot.TransitionTo(transitionInTime);
		}

		FXMachine.StartLevel(FXMachine.GetAllSoundStreams());
		SoundManager.StartLevel();
		BreathManager.StartLevel();

		System.GC.Collect();
	}

	void Update() {
		if (paused) {
			return;
		}

		// A source set while audioSourceStarted is false is played on the next unpaused frame.
		if (audioSource && !audioSourceStarted) {
			audioSource.Play();
			audioSourceStarted = true;
		}

		timeSinceLevelLoad += Time.deltaTime;

		foreach (Moment moment in CutsceneMoments) {
			// The comparison is strictly greater-than, so a moment at time 0 fires on the first
			// unpaused frame with a nonzero deltaTime.
			if (moment.isFresh && timeSinceLevelLoad > moment.time) {
				moment.isFresh = false;
				switch (moment.action) {
					case CutsceneAction.GO_TURN_OFF:
						this.TurnOffGameObject(moment.theObject);
						break;
					case CutsceneAction.GO_TURN_ON:
						this.TurnOnGameObject(moment.theObject);
						break;
					case CutsceneAction.LIGHT_RESIZE:
						this.ResizeLight(moment.theObject, moment.value);
						break;
					case CutsceneAction.MATERIAL_CHANGE:
						this.ChangeMaterial(moment.theObject, moment.material);
						break;
					case CutsceneAction.PLAY_SOUND:
						this.PlaySound(moment.text);
						break;
					case CutsceneAction.TRIGGER:
						// The target object needs a Triggerable component; the cutscene's own
						// GameObject is passed as the trigger source.
						moment.theObject.GetComponent<Triggerable>().Trigger(this.gameObject);
						break;
				}
			}
		}

		if (timeSinceLevelLoad >= cutsceneDuration) {
			// Starting values are captured on the first frame past cutsceneDuration, because both
			// arrays start empty; if allWssLights is empty there is nothing to capture.
			if (lightRanges.Length != allWssLights.Length) {
				lightRanges = new float[allWssLights.Length];
				lightIntensities = new float[allWssLights.Length];

				for (byte i = 0; i < allWssLights.Length; i++) {
					lightRanges[i] = allWssLights[i].range;
					lightIntensities[i] = allWssLights[i].intensity;
				}
			}

			for (byte i = 0; i < allWssLights.Length; i++) {
				// Lerp clamps t to 0..1, e.g. fadeOutTime 2 and one second past the duration give
				// t 0.5, so range and intensity are halved.
				allWssLights[i].SetRange(Mathf.Lerp(lightRanges[i], 0, (timeSinceLevelLoad - cutsceneDuration) / fadeOutTime));
				allWssLights[i].intensity = Mathf.Lerp(lightIntensities[i], 0, (timeSinceLevelLoad - cutsceneDuration) / fadeOutTime);
			}

			if (timeSinceLevelLoad >= cutsceneDuration + fadeOutTime) {
				// The next scene is the build index after the current one.
				EndLevel(SceneManager.GetActiveScene().buildIndex + 1, isLastLevelOfWorld);
			}
		}
	}

	private void TurnOffGameObject(GameObject obj)
	{
		obj.SetActive(false);
	}

	private void TurnOnGameObject(GameObject obj)
	{
		obj.SetActive(true);
	}

	private void ResizeLight(GameObject obj, float val)
	{
		obj.GetComponent<WssLight>().SetRange(val);
	}

	private void ChangeMaterial(GameObject obj, Material newMat)
	{
        // A RenderedObject gets the new material's four colour properties as a render profile
        // instead of the material itself; both paths need a Renderer.
        RenderedObject rendered = obj.GetComponent<RenderedObject>();
		Renderer objRend = obj.GetComponent<Renderer>();

        if (rendered) {
            RenderedObject.RenderProfile rp = new RenderedObject.RenderProfile(
                newMat.GetColor("_Color"),
                newMat.GetColor("_UpColor"),
                newMat.GetColor("_SideColor"),
                newMat.GetColor("_ForwardColor"),
                objRend.receiveShadows, false
            );

            rendered.SetRenderProfile(rp);
        } else {
            objRend.material = newMat;
        }
	}

	public void PlaySound(string soundName)
	{
		audioSource = SoundManager.PlaySound(soundName, 1.0f, 1.0f, 0.0f);
	}

	public static void SetPaused(bool paused = true) {
		_instance.paused = paused;

		// Sleep is disabled while paused and set back to the system setting while running.
		if (paused) {
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		} else {
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}

		for (byte i = 0; i < _instance.animators.Length; i++) {
			_instance.animators[i].speed = paused ? 0 : 1;
		}
		if (_instance.audioSource) {
			if (paused) {
				_instance.audioSource.Pause();
			} else {
				_instance.audioSource.Play();
				_instance.audioSourceStarted = true;
			}
		}
		for (byte i = 0; i < _instance.allWssLights.Length; i++) {
			// Flickering is toggled on every call, whatever the paused value.
			_instance.allWssLights[i].ToggleFlickering();
		}
		for (byte i = 0; i < _instance.allPFXs.Length; i++) {
			if (paused) {
				_instance.allPFXs[i].Pause();
			} else {
				_instance.allPFXs[i].Play();
			}
		}
	}

	public static void SkipCutscene() {
		// Ends the level at once, skipping any remaining moments and the light fade.
		EndLevel(SceneManager.GetActiveScene().buildIndex + 1, _instance.isLastLevelOfWorld);
	}

	public static void SetAudioSource(AudioSource audioSource) {
		_instance.audioSource = audioSource;
	}

	public static void EndLevel(int targetLevel, bool isLastLevelOfWorld = false) {
		TerrainManager.EndLevel(isLastLevelOfWorld);
		FXMachine.EndLevel(isLastLevelOfWorld);
		SoundManager.EndLevel(isLastLevelOfWorld);
		PoolManager.EndLevel(isLastLevelOfWorld);
		BreathManager.EndLevel(isLastLevelOfWorld);

		GlobalController.LoadSceneManual(targetLevel);
	}

	public static CutsceneManager GetInstance() {
		return _instance;
	}

}
