/*
 * Silences this object's AudioSource at start when the initialised global settings have music
 * turned off.
 */
using UnityEngine;

public class MusicAudioSource : MonoBehaviour {

	void Start () {
        if (GlobalController.IsInitialized() && !GlobalController.musicEnabled) {
            GetComponent<AudioSource>().volume = 0f;
        }
    }
}
