/*
 * Lets cutscene events play a named sound through CutsceneManager's audio source.
 */
using UnityEngine;

public class CutsceneSoundThunk : MonoBehaviour {
    public void PlaySound(string soundName) {
        CutsceneManager.SetAudioSource(SoundManager.GetAudioSource(soundName, 1f, 1f, 0f));
    }
}
