/*
 * Plays a one-shot start sound, then a looping sound, and a one-shot end sound when toggled off,
 * fading the loop in and out over easeTime. Trigger and Untrigger both call ToggleSound, which
 * flips isPlaying and borrows or returns a pooled AudioSource from SoundManager. Update advances
 * the fade and hands the source back once it has reached zero. Scale adds to the loop's volume, or
 * stores the amount in offset until a source exists.
 */
using UnityEngine;

public class ContinuingSound : MonoBehaviour, Triggerable, Scalable
{
	public string startSound;
	public string duringSound;
	public string endSound;
	public bool isPlaying;
	public bool scales;
	public float scaleRatio = 1f;
	public float easeTime;
	public bool startsFadedOut;

	public float pitch = 1f;
	public float stereoPan = 0f;
	public float spatialBlend = 0f;

	private AudioSource duringSource;
	private float easeTimer;
	private float targetVolume, previousVolume;
	private float offset = 0f;

	// Use this for initialization
	void Start ()
	{
		// Clearing isPlaying first makes ToggleSound take its start branch, so a sound marked as
		// playing in the inspector really starts.
		if (isPlaying) {
			isPlaying = false;
			ToggleSound();
		}

		if (startsFadedOut && duringSource) {
			duringSource.volume = 0f;
		}
	}

	void OnDisable() {
		if (isPlaying) {
			ToggleSound();
			// Update, which carries out the fade-out, does not run on a disabled object
			easeTimer = 0;
			SoundManager.ReturnAudioSource(duringSource);
			duringSource = null;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// When scales is set the fade never advances, and the volume is left to Scale.
		if (!scales && easeTimer > 0) {
			easeTimer -= Time.deltaTime;

			if (duringSource) {
				// Lerp runs from target back to previous as easeTimer falls, e.g. easeTime 2,
				// previous 0 and target 0.8 give a volume of 0.4 at easeTimer 1.
				duringSource.volume = Mathf.Lerp(targetVolume, previousVolume, easeTimer / easeTime);

				if (easeTimer <= 0 && duringSource.volume == 0) {
					duringSource.loop = false;
					duringSource.Stop();
					SoundManager.ReturnAudioSource(duringSource);
					duringSource = null;
				}
			}
		}
	}

	private void ToggleSound() {
		if (isPlaying) {
			if (duringSource) {
				targetVolume = 0f;
				previousVolume = duringSource.volume;
				easeTimer = easeTime;

				if (easeTime == 0) {
					duringSource.volume = 0f;
					duringSource.loop = false;
					duringSource.Stop();
					SoundManager.ReturnAudioSource(duringSource);
					duringSource = null;
				}
			}

			SoundManager.PlaySoundAt(endSound, Vector3.zero, spatialBlend, -1f, pitch, stereoPan);
		} else {
			SoundManager.PlaySoundAt(startSound, Vector3.zero, spatialBlend, -1f, pitch, stereoPan);
			// A source still easing out from the last time is handed back first.
			SoundManager.ReturnAudioSource(duringSource);
			duringSource = SoundManager.GetAudioSource(duringSound, -1f, pitch, stereoPan);

			if (duringSource) {
				duringSource.loop = true;
				duringSource.spatialBlend = spatialBlend;
				targetVolume = duringSource.volume;
				duringSource.Play();
				easeTimer = easeTime;

				if (easeTime > 0) {
					previousVolume = 0f;
					duringSource.volume = 0f;
				}
			}
		}

		isPlaying = !isPlaying;
	}

	void Triggerable.Trigger(GameObject triggeredBy)
	{
		ToggleSound();
	}

	void Triggerable.Untrigger(GameObject triggeredBy)
	{
		ToggleSound();
	}

	void Scalable.Scale(float amount, GameObject triggeredBy)
	{
		if (duringSource) {
			duringSource.volume += amount * targetVolume * scaleRatio + offset * targetVolume;
			offset = 0f;
		} else {
			offset = amount * scaleRatio;
		}
	}
}
