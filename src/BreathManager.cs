/*
 * Plays a player breathing loop that is picked each frame from whether the player is moving, on
 * hard terrain and fast, and crossfades between two pooled audio sources taken from SoundManager.
 * Update fades the current source up to targetVolume and the previous source down to zero, then
 * returns the previous one to the pool. GetCurrentSoundName sets isHard and isFast from the
 * player's node and speed. Stopping after hard or fast movement plays the recover sound once
 * before idle, and idle replays a one-shot clip every idleRecurTime seconds. The single instance
 * survives scene loads and is reset through StartLevel.
 */
using UnityEngine;

public class BreathManager : MonoBehaviour {

    /// <summary>
    /// Set in Awake; StartLevel and EndLevel reach the component through this field, so an instance
    /// must already exist when they are called.
    /// </summary>
    private static BreathManager _instance;



    public string easySlowSound;
    public string easyFastSound;
    public string hardSlowSound;
    public string hardFastSound;
    public string idleSound;
    public string recoverSound;

    private string currentSoundName;
    private bool isHard, isFast;

    /// <summary>
    /// Overwritten with the volume of each source SoundManager hands out, or with 0 when only a
    /// blank source is available.
    /// </summary>
    public float targetVolume = 0.5f;
    private AudioSource audioSource;

    public float fadeOutTime = 5f;
    public float crossFadeTime = 0.5f;
    private AudioSource fadingOutAudioSource;

    public float idleRecurTime = 5f;
    private float idleTimer;

    /// <summary>
    /// How long the outgoing source takes to fade: crossFadeTime after an ordinary change of sound,
    /// fadeOutTime when easing into idle.
    /// </summary>
    private float currentTotalFadeTime;

    private static float SPEED_THRESHOLD = 6f;
    private static string[] hardTerrains = { "SnowDeep", "SnowBridge", "SnowStairs", "SnowButton", "SnowGlyph", "SandyFloorSteps", "ClayRoofSteps", "SandyStairs", "TileStairs" };
    private bool isIdle = true;

    void Awake() {
        _instance = this;
        DontDestroyOnLoad(this);
    }

    // Use this for initialization
    void Start () {
        Init();
    }
    
    private void Init() {
        // When no idle source comes back, a blank source stands in so Update always has a source
        // to work on; either way it starts silent and Update raises it to targetVolume.
        audioSource = SoundManager.GetAudioSource(idleSound, -1, 1f, 0);
        if (audioSource) {
            // initialize
            targetVolume = audioSource.volume;
            currentSoundName = idleSound;
            currentTotalFadeTime = crossFadeTime;
        }
        else {
            audioSource = SoundManager.GetBlankAudioSource();
        }
        if (audioSource) {
            audioSource.volume = 0f;
        }

        idleTimer = idleRecurTime;        
    }

    // Update is called once per frame
    void Update () {
        if (!audioSource) {
            return;
        }

        // fade in
        if (audioSource.volume < targetVolume) {
            // Raises the volume by targetVolume every crossFadeTime seconds: with targetVolume 0.5
            // and crossFadeTime 0.5 it gains 1 per second and reaches 0.5 after half a second.
            audioSource.volume = audioSource.volume + Time.deltaTime * targetVolume / crossFadeTime;
            if (audioSource.volume > targetVolume) {
                audioSource.volume = targetVolume;
            }
        }
        // fade out
        if (fadingOutAudioSource) {
            // The rate uses the incoming sound's targetVolume, so an outgoing source that is
            // louder than that takes longer than currentTotalFadeTime to reach zero; with no
            // incoming sound (targetVolume 0) it fades as from full volume.
            fadingOutAudioSource.volume = fadingOutAudioSource.volume - Time.deltaTime * (targetVolume > 0f ? targetVolume : 1f) / currentTotalFadeTime;
            if (fadingOutAudioSource.volume <= 0f) {
                fadingOutAudioSource.volume = 0f;
                SoundManager.ReturnAudioSource(fadingOutAudioSource);
                fadingOutAudioSource = null;
            }
        }


        // idle recurrent sound
        if (idleTimer > 0f) {
            // Counts only while positive; any change of sound sets it to 0, which stops the idle
            // repeats until idle is entered again.
            idleTimer -= Time.deltaTime;
            if (idleTimer <= 0f) {
                // play sound again
                idleTimer += idleRecurTime;
                audioSource.clip = SoundManager.GetClip(idleSound);
                audioSource.Play();
            }
        }

        string soundToPlay = GetCurrentSoundName();
        // something has changed
        if (soundToPlay != currentSoundName) {
            idleTimer = 0f;

            // to idle, but not interrupting recover
            if (soundToPlay == idleSound) {
                // A recover clip that is still playing is left to finish; currentSoundName is not
                // updated, so this check repeats each frame until the clip ends.
                if (currentSoundName != recoverSound || !audioSource.isPlaying) {
                    idleTimer = idleRecurTime;

                    if (currentSoundName != recoverSound) {
                        if (fadingOutAudioSource) {
                            SoundManager.ReturnAudioSource(fadingOutAudioSource);
                        }
                        // Going from a moving sound straight to idle fades that sound over the
                        // longer fadeOutTime; a finished recover clip is returned to the pool at
                        // once instead.
                        currentTotalFadeTime = fadeOutTime;
                        fadingOutAudioSource = audioSource;
                    } else {
                        SoundManager.ReturnAudioSource(audioSource);
                    }

                    audioSource = SoundManager.GetAudioSource(idleSound, -1, 1f, 0);
                    if (audioSource) {
                        targetVolume = audioSource.volume;
                    }
                    else {
                        audioSource = SoundManager.GetBlankAudioSource();
                        targetVolume = 0f;
                    }
                    // The idle source is not played here; the first idle clip starts when
                    // idleTimer runs out, idleRecurTime seconds later.
                    audioSource.loop = false;

                    currentSoundName = soundToPlay;
                }
            }
            // out of idle
            else {
                if (fadingOutAudioSource) {
                    SoundManager.ReturnAudioSource(fadingOutAudioSource);
                }
                fadingOutAudioSource = audioSource;

                audioSource = SoundManager.GetAudioSource(soundToPlay, -1, 1f, 0);
                if (audioSource) {
                    targetVolume = audioSource.volume;
                    audioSource.volume = 0f;
                    audioSource.loop = true;
                    audioSource.Play();
                }
                else {
                    audioSource = SoundManager.GetBlankAudioSource();
                    targetVolume = 0f;
                }
                currentTotalFadeTime = crossFadeTime;
                // Recover plays once at full volume with no fade in, and the idle branch uses
                // isPlaying to tell when it has ended.
                if (soundToPlay == recoverSound && audioSource) {
                    audioSource.loop = false;
                    audioSource.volume = targetVolume;
                }

                currentSoundName = soundToPlay;
            }
        }
    }

    string GetCurrentSoundName() {
        // The player counts as idle when it has no target node. The flags from the last moving
        // frame decide whether recovery plays first, and they are cleared so the next idle frame
        // returns idleSound.
        isIdle = Player.GetTargetNode() == null;
        if (isIdle) {
            if (isHard || isFast) {
                isHard = false; isFast = false;
                return recoverSound;
            }
            isHard = false; isFast = false;
            return idleSound;
        }

        isHard = false;
        // Terrain is hard only when the current node's terrain string exactly matches one of the
        // listed names.
        for (byte i = 0; i < hardTerrains.Length; i++) {
            if (Player.GetCurrentNode().terrain == hardTerrains[i]) {
                isHard = true;
                break;
            }
        }
        // A speed of 6 or more counts as fast: 6 on SnowStairs gives hardFastSound, and 5.9 there
        // gives hardSlowSound.
        isFast = Player.GetSpeed() >= SPEED_THRESHOLD;

        if (isHard) {
            if (isFast) {
                return hardFastSound;
            }
            return hardSlowSound;
        }

        if (isFast) {
            return easyFastSound;
        }
        return easySlowSound;
    }

    public static void StartLevel() {
        _instance.Init();
    }

    /// <summary>
    /// With false nothing happens, and the instance stays alive for the next level.
    /// </summary>
    public static void EndLevel(bool destroyMyself) {
        if (destroyMyself) {
            Destroy(_instance.gameObject);
        }
    }
}
