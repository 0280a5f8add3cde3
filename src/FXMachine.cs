using System.Collections.Generic;
using UnityEngine;

/*	FXMachine creates ambient sounds out of a randomized list of sound bites and timing.
	The ultimate goal with this machine is to generate an endless sense of eerie isolation
	and to audibly fill the space of abstract environments.

	Each stream is equipped with custom sounds, timings and randomizations. Sound chosen for
	a stream is randomized from a list of sounds given in the inspector under Stream.
	Each stream also contains volume, pitch and pan stereo ranges, which are randomized for every sound played.
	Timings are randomized between minCalmTime and maxCalmTime after a sound has ended before the next sound is played.
	Each stream may also be turned into a looping stream by setting 'loops' to true, or by setting both calm times to 0,
	which will loop a random sound from the sound list and disable timings.

	Streams named in the list passed to StartLevel are disabled for that level.
	*/

public class FXMachine : MonoBehaviour
{


	//This class object is required for speed increases, as well as having individual control over individual streams.
	[System.Serializable]
	public class SoundStream
	{
		public string name;                         //A custom name, should be set to the same as in soundDict

		public bool enabled;
		public float playNextSound;


		//Select a category of sounds to trigger from
       
		public string[] soundList = new string[0];

		//Volume 
		public float maxVolume = 1.0f;
		public float minVolume;

		//Pitch
		public float maxPitch = 1.0f;
		public float minPitch = 1.0f;

		//Pan Stereo
		public float minPanStereo = 0f;
		public float maxPanStereo = 0f;

		//Time until the next sound in the same category is triggered - cannot be less than the length of the sound bite
		public float minCalmTime;
		public float maxCalmTime = 0;
        
        public bool loops;
    }


    private const byte AUDIO_SOURCES_INITIAL_CAPACITY = 2;

    private static FXMachine _instance;
    
    public SoundStream[] soundStreams = new SoundStream[0];		//Streams of sound required for this scene.

    public Dictionary<string, SoundStream> soundDict;

    public float fadeInTime = 1f;       //How long to fade in volume for at the start of a level
    public Dictionary<byte, AudioSource> loopingSourcesDict;

    private float currentFadeTime = 1;
    private AudioSource currentAudioSource;     //Required in case the sound needs to be stopped later

    private List<AudioSource> audioSources;
    private List<float> volumes;

    private float fadeInTimer;
    private bool fadingIn = true;
    private bool soundEnded;

    void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(this);         //Keeps this object alive across scene changes
        
        //Initiate dictionary from inspector
        soundDict = new Dictionary<string, SoundStream>(soundStreams.Length);
        for (byte i = 0; i < soundStreams.Length; i++)
        {
            soundDict[soundStreams[i].name] = soundStreams[i];
            soundDict[soundStreams[i].name].enabled = false;
        }

        loopingSourcesDict = new Dictionary<byte, AudioSource>(4);
        audioSources = new List<AudioSource>(AUDIO_SOURCES_INITIAL_CAPACITY);
        volumes = new List<float>(AUDIO_SOURCES_INITIAL_CAPACITY);

        fadeInTimer = fadeInTime;
        fadingIn = true;
    }

    void Update()
    {
        for (byte i = 0; i < soundStreams.Length; i++)
        {
            //  Checks if the sound needs to be triggered - if time elapsed is more than the time set inside playNextSound
            if (soundStreams[i].enabled && !soundStreams[i].loops && Time.timeSinceLevelLoad > soundStreams[i].playNextSound && soundStreams[i].soundList.Length > 0)
            {
                // Drawn before the volume check so a silent stream keeps its spacing; with both
                // calm times at zero the wait is zero and the stream is polled every frame.
                float nextSoundWait = Random.Range(soundStreams[i].minCalmTime, soundStreams[i].maxCalmTime);

                if (GlobalController.sfxVolume > 0)
                {
                    //Creates a randomized sound from a stream to play
                    byte currentSoundIndex = (byte)Random.Range(0, soundStreams[i].soundList.Length);
                    float currentVolume = Random.Range(soundStreams[i].minVolume, soundStreams[i].maxVolume);
                    float currentPitch = Random.Range(soundStreams[i].minPitch, soundStreams[i].maxPitch);
                    float currentPanStereo = Random.Range(soundStreams[i].minPanStereo, soundStreams[i].maxPanStereo);

                    //Sets a current sound, plays with randomized volume and occurrence rate (rate > minimum sound time)
                    currentAudioSource = SoundManager.PlaySound(soundStreams[i].soundList[currentSoundIndex], currentVolume, currentPitch, currentPanStereo);

                    if (currentAudioSource && currentAudioSource.clip)
                    {
                        // The next sound waits for the whole clip plus the calm gap, so sounds in
                        // one stream never overlap; a 3 s clip with a 2 s wait fires again 5 s
                        // later.
                        soundStreams[i].playNextSound = Time.timeSinceLevelLoad + currentAudioSource.clip.length + nextSoundWait;
                    }
                    else
                    {
                        // Without a clip the gap alone is used, so a missing sound is retried
                        // after the calm time rather than every frame.
                        soundStreams[i].playNextSound = Time.timeSinceLevelLoad + nextSoundWait;
                        Debug.LogError("There's no audio source! " + soundStreams[i].soundList[currentSoundIndex]);
                    }
                }
                else
                {
                    // With effects muted, nothing plays but the schedule still advances, so
                    // unmuting resumes at the normal rhythm instead of firing every stream at
                    // once.
                    soundStreams[i].playNextSound = Time.timeSinceLevelLoad + nextSoundWait;
                }
            }
        } //end for


        //Calculate volume adjustment
        float volumeMultiplier = 1;
        // Once a fade-out has finished, every tracked source stays silent until StartLevel clears
        // soundEnded.
        if (soundEnded)
        {
            volumeMultiplier = 0;
        }
        else if (fadeInTimer > 0)
        {
            // Ratio of time left, from 1 down to 0; a fade-in flips it so volume rises, a fade-out
            // keeps it so volume falls. With a 2 s fade and 0.5 s left, a fade-in gives 0.75 and a
            // fade-out 0.25.
            volumeMultiplier = fadeInTimer / currentFadeTime;
            if (fadingIn)
            {
                volumeMultiplier = 1 - volumeMultiplier;
            }
            fadeInTimer -= Time.deltaTime;
            // Only a fade-out latches silence; a finished fade-in leaves the multiplier at 1.
            if (!fadingIn && fadeInTimer <= 0)
            {
                soundEnded = true;
            }
        }

        //Update the volume on all playing audio sources - also handle particular ones if they stopped
        for (int i = audioSources.Count - 1; i >= 0; --i)
        {
            if (!audioSources[i].isPlaying)
            {
                SoundManager.ReturnAudioSource(audioSources[i]);
                audioSources.RemoveAt(i);
                volumes.RemoveAt(i);
            }
            else
            {
                // Volume is recomputed from the stored base volume each frame, so fades never
                // compound on an already-scaled value.
                audioSources[i].volume = volumes[i] * GlobalController.sfxVolume * volumeMultiplier;
            }
        }
    }

    /// <summary>
    /// Looping streams get their own source, kept in loopingSourcesDict under the stream index so
    /// StartLevel can stop it when the stream is disabled.
    /// </summary>
    private void StartLoopingSound(byte index)
    {
        //Creates a randomized sound from a stream to play
        byte currentSoundIndex = (byte)Random.Range(0, soundStreams[index].soundList.Length);
        float currentVolume = Random.Range(soundStreams[index].minVolume, soundStreams[index].maxVolume);
        float currentPitch = Random.Range(soundStreams[index].minPitch, soundStreams[index].maxPitch);
        float currentPanStereo = Random.Range(soundStreams[index].minPanStereo, soundStreams[index].maxPanStereo);

        //Sets a current sound, plays with randomized volume and occurrence rate (rate > minimum sound time)
        currentAudioSource = SoundManager.GetAudioSource(soundStreams[index].soundList[currentSoundIndex], currentVolume, currentPitch, currentPanStereo);

        if (currentAudioSource)
        {
            currentAudioSource.loop = true;
            currentAudioSource.Play();
            audioSources.Add(currentAudioSource);
            // The source's starting volume becomes the base that Update scales by the effects
            // volume and fade.
            volumes.Add(currentAudioSource.volume);
            // Add throws if this index already has a source; callers check ContainsKey first.
            loopingSourcesDict.Add(index, currentAudioSource);
        }
    }

    public static string[] GetAllSoundStreams()
    {
        if (_instance != null && _instance.soundStreams != null)
        {
            string[] names = new string[_instance.soundStreams.Length];
            for (byte i = 0; i < _instance.soundStreams.Length; i++)
            {
                names[i] = _instance.soundStreams[i].name;
            }

            return names;
        }

        return new string[0];
    }

    /// <summary>
    /// Restarts the fade-in, then enables or disables each stream by the given names; a disabled
    /// looping stream has its source stopped and dropped.
    /// </summary>
    public static void StartLevel(string[] disabledNames)
    {
        _instance.fadeInTimer = _instance.fadeInTime;
        _instance.currentFadeTime = _instance.fadeInTime;
        _instance.fadingIn = true;
        _instance.soundEnded = false;

        for (byte i = 0; i < _instance.soundStreams.Length; i++)
        {
            if (System.Array.Exists(disabledNames, delegate (string name) { return name == _instance.soundStreams[i].name; }))
            {
                _instance.soundDict[_instance.soundStreams[i].name].enabled = false;

                if (_instance.loopingSourcesDict.ContainsKey(i))
                {
                    _instance.loopingSourcesDict[i].Stop();
                    _instance.loopingSourcesDict.Remove(i);
                }
            }
            else
            {
                // A stream becomes looping if it is flagged loops and not yet enabled, or if both
                // calm times are zero on a stream that has never been scheduled.
                if (!_instance.soundDict[_instance.soundStreams[i].name].enabled && _instance.soundStreams[i].loops ||
                   (_instance.soundStreams[i].minCalmTime == 0 && _instance.soundStreams[i].maxCalmTime == 0 && _instance.soundStreams[i].playNextSound == 0))
                {
                    // Fixes the stream as looping so Update's one-shot scheduling skips it from
                    // now on.
                    _instance.soundStreams[i].loops = true;
                    if (_instance.soundStreams[i].loops && !_instance.loopingSourcesDict.ContainsKey(i))
                    {
                        _instance.StartLoopingSound(i);
                    }
                }

                _instance.soundDict[_instance.soundStreams[i].name].enabled = true;
            }
        }
    }

    /// <summary>
    /// A negative time means use fadeInTime; currentFadeTime is stored so Update's ratio covers the
    /// fade length actually chosen.
    /// </summary>
    public static void FadeOut(float fadeOutTime = -1)
    {
        if (fadeOutTime < 0)
        {
            _instance.fadeInTimer = _instance.fadeInTime;
        }
        else
        {
            _instance.fadeInTimer = fadeOutTime;
        }

        _instance.currentFadeTime = _instance.fadeInTimer;
        _instance.fadingIn = false;
    }

    public static void EndLevel(bool destroyMyself)
    {
        if (destroyMyself)
        {
            Destroy(_instance.gameObject);
        }
        else if (_instance)
        {
            // Prevents any sudden noises we pre-cached before the level transition
            for (byte j = 0; j < _instance.soundStreams.Length; j++)
            {
                // playNextSound is measured in time since level load, which restarts with the next
                // scene; shifting it back keeps each stream's remaining wait.
                _instance.soundStreams[j].playNextSound -= Time.timeSinceLevelLoad;
                _instance.soundStreams[j].enabled = false;
            }
            // The faded loops go back with SoundManager.EndLevel; StartLevel starts them afresh
            _instance.audioSources.Clear();
            _instance.volumes.Clear();
            _instance.loopingSourcesDict.Clear();
        }
    }
}
