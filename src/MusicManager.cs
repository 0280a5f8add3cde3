/*
 * Plays the level's music as layers: every layer's source plays from StartMusic on, the first one
 * audible, and each Solve fades in the next layer while UnSolve fades the last one out again.
 * FadeOut silences the music over the given time; the music setting mutes it. One instance per
 * level scene.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    private static MusicManager _instance;

    public AudioSource[] layers = new AudioSource[0];   //Played together; layer i is heard once i puzzles are solved
    public float volume = 1f;
    public float layerFadeTime = 2f;

    private float[] levels;         //How far each layer is faded in, 0 to 1
    private int solved;
    private float fadeOutTime, fadeOutTimer;
    private bool fadingOut;

    void Awake()
    {
        _instance = this;
        levels = new float[layers.Length];
    }

    void Update()
    {
        float fade = 1;
        if (fadingOut)
        {
            fadeOutTimer -= Time.deltaTime;
            fade = fadeOutTimer > 0 ? fadeOutTimer / fadeOutTime : 0;
        }

        for (int i = 0; i < layers.Length; i++)
        {
            levels[i] = Mathf.Clamp(levels[i] + (i <= solved ? 1 : -1) * Time.deltaTime / layerFadeTime, 0, 1);
            layers[i].volume = levels[i] * volume * fade * (GlobalController.musicEnabled ? GlobalController.musicVolume : 0);
        }
    }

    public static void StartMusic()
    {
        if (!_instance)
        {
            return;
        }

        _instance.solved = 0;
        _instance.fadingOut = false;
        foreach (AudioSource layer in _instance.layers)
        {
            layer.volume = 0;
            layer.loop = true;
            layer.Play();
        }
    }

    public static void FadeOut(float time)
    {
        if (_instance)
        {
            _instance.fadeOutTime = time;
            _instance.fadeOutTimer = time;
            _instance.fadingOut = true;
        }
    }

    public static void PauseSound()
    {
        if (_instance)
        {
            foreach (AudioSource layer in _instance.layers)
            {
                layer.Pause();
            }
        }
    }

    public static void UnPauseSound()
    {
        if (_instance)
        {
            foreach (AudioSource layer in _instance.layers)
            {
                layer.UnPause();
            }
        }
    }

    public static void Solve()
    {
        if (_instance)
        {
            _instance.solved++;
        }
    }

    public static void UnSolve()
    {
        if (_instance)
        {
            _instance.solved--;
        }
    }
}
