/*
 * Plays the named sounds listed in the inspector through a pool of AudioSources kept on child
 * objects of this one. A volume of -1 means the sound's own volume and a spatial blend of -1 the
 * sound's own blend; the sound-effects setting scales every volume handed out. Sources from
 * PlaySound go back to the pool by themselves once they end (not while paused). FadeOut fades every playing source
 * except the non-fading ones; EndLevel(false) takes the faded ones back. The single instance
 * survives scene loads.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    [System.Serializable]
    public class Sound
    {
        public string name;
        public AudioClip clip;
        public float volume = 1f;
        public float spatialBlend;
    }

    private static SoundManager _instance;

    public Sound[] sounds = new Sound[0];

    private Dictionary<string, Sound> soundDict;
    private List<AudioSource> pool = new List<AudioSource>();
    private List<AudioSource> oneShots = new List<AudioSource>();
    private List<AudioSource> nonFading = new List<AudioSource>();
    private Dictionary<AudioSource, float> fadeVolumes = new Dictionary<AudioSource, float>();   //Volume of each fading source when the fade began
    private float fadeTime, fadeTimer;

    void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(this);

        soundDict = new Dictionary<string, Sound>(sounds.Length);
        for (int i = 0; i < sounds.Length; i++)
        {
            soundDict[sounds[i].name] = sounds[i];
        }
    }

    void Update()
    {
        for (int i = oneShots.Count - 1; i >= 0; --i)
        {
            if (!oneShots[i].isPlaying && oneShots[i].time == 0)
            {
                ReturnAudioSource(oneShots[i]);
            }
        }

        if (fadeVolumes.Count > 0)
        {
            fadeTimer -= Time.deltaTime;
            float ratio = fadeTimer > 0 ? fadeTimer / fadeTime : 0;
            foreach (KeyValuePair<AudioSource, float> pair in fadeVolumes)
            {
                pair.Key.volume = pair.Value * ratio;
            }
        }
    }

    private static Sound GetSound(string soundName)
    {
        Sound sound = null;
        if (_instance && soundName != null)
        {
            _instance.soundDict.TryGetValue(soundName, out sound);
        }
        return sound;
    }

    public static bool HasInstance()
    {
        return _instance != null;
    }

    public static AudioClip GetClip(string soundName)
    {
        Sound sound = GetSound(soundName);
        return sound == null ? null : sound.clip;
    }

    /// <summary>
    /// A source from the pool with no clip, not playing and not looping; null without an instance.
    /// </summary>
    public static AudioSource GetBlankAudioSource()
    {
        if (!_instance)
        {
            return null;
        }

        // A paused source that was taken back may be resumed by its holder, so only silent ones are handed out
        AudioSource source = _instance.pool.Find(s => !s.isPlaying);
        if (source)
        {
            _instance.pool.Remove(source);
        }
        else
        {
            source = new GameObject("PooledAudioSource").AddComponent<AudioSource>();
            source.transform.SetParent(_instance.transform);
        }
        source.clip = null;
        source.loop = false;
        source.transform.localPosition = Vector3.zero;
        return source;
    }

    /// <summary>
    /// A pooled source set up for the named sound but not playing; null for an unknown name.
    /// </summary>
    public static AudioSource GetAudioSource(string soundName, float volume = -1, float pitch = 1, float stereoPan = 0, float spatialBlend = 0, float minDistance = AudioUtil.DEFAULT_MIN_DISTANCE, float maxDistance = AudioUtil.DEFAULT_MAX_DISTANCE, AudioRolloffMode rolloff = AudioRolloffMode.Logarithmic)
    {
        Sound sound = GetSound(soundName);
        if (sound == null)
        {
            return null;
        }

        AudioSource source = GetBlankAudioSource();
        source.clip = sound.clip;
        source.volume = (volume < 0 ? sound.volume : volume) * (GlobalController.sfxEnabled ? GlobalController.sfxVolume : 0);
        source.pitch = pitch;
        source.panStereo = stereoPan;
        source.spatialBlend = spatialBlend < 0 ? sound.spatialBlend : spatialBlend;
        source.minDistance = minDistance;
        source.maxDistance = maxDistance;
        source.rolloffMode = rolloff;
        return source;
    }

    public static AudioSource PlaySound(string soundName, float volume = -1, float pitch = 1, float stereoPan = 0, float spatialBlend = 0)
    {
        return Play(GetAudioSource(soundName, volume, pitch, stereoPan, spatialBlend));
    }

    public static AudioSource PlaySoundAt(string soundName, Vector3 position, float spatialBlend, float volume = -1, float pitch = 1, float stereoPan = 0, float minDistance = AudioUtil.DEFAULT_MIN_DISTANCE, float maxDistance = AudioUtil.DEFAULT_MAX_DISTANCE, AudioRolloffMode rolloff = AudioRolloffMode.Logarithmic)
    {
        AudioSource source = GetAudioSource(soundName, volume, pitch, stereoPan, spatialBlend, minDistance, maxDistance, rolloff);
        if (source)
        {
            source.transform.position = position;
        }
        return Play(source);
    }

    private static AudioSource Play(AudioSource source)
    {
        if (source)
        {
            source.Play();
            _instance.oneShots.Add(source);
        }
        return source;
    }

    /// <summary>
    /// Plays a sound that FadeOut leaves alone, such as the level-complete sound.
    /// </summary>
    public static void PlayNonFadingSound(string soundName)
    {
        AudioSource source = PlaySound(soundName);
        if (source)
        {
            _instance.nonFading.Add(source);
        }
    }

    /// <summary>
    /// Stops the source and puts it back in the pool; returning it again does no harm.
    /// </summary>
    public static void ReturnAudioSource(AudioSource source)
    {
        if (!_instance || !source)
        {
            return;
        }

        source.Stop();
        _instance.oneShots.Remove(source);
        _instance.nonFading.Remove(source);
        _instance.fadeVolumes.Remove(source);
        if (!_instance.pool.Contains(source))
        {
            _instance.pool.Add(source);
        }
    }

    public static void StartLevel()
    {
        if (_instance)
        {
            _instance.fadeVolumes.Clear();
        }
    }

    public static void FadeOut(float time)
    {
        if (!_instance)
        {
            return;
        }

        _instance.fadeTime = time;
        _instance.fadeTimer = time;
        foreach (AudioSource source in _instance.GetComponentsInChildren<AudioSource>())
        {
            if (source.isPlaying && !_instance.nonFading.Contains(source))
            {
                _instance.fadeVolumes[source] = source.volume;
            }
        }
    }

    /// <summary>
    /// With false the faded sources, whose holders go with the level, are taken back.
    /// </summary>
    public static void EndLevel(bool destroyMyself)
    {
        if (!_instance)
        {
            return;
        }

        if (destroyMyself)
        {
            Destroy(_instance.gameObject);
        }
        else
        {
            foreach (AudioSource source in new List<AudioSource>(_instance.fadeVolumes.Keys))
            {
                ReturnAudioSource(source);
            }
        }
    }
}
