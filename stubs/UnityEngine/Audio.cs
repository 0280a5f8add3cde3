// Stands in for the Unity engine: audio clips and sources (stored values, no sound).
namespace UnityEngine {
	public sealed class AudioClip : Object {
		public AudioClip(string name, float length) { this.name = name; this.length = length; }
		public float length { get; }
	}

	public enum AudioRolloffMode { Logarithmic }

	// isPlaying follows the game clock: a non-looping clip stops once its length has passed; Play resumes a paused source;
	// time is the play position, 0 once stopped or ended.
	public sealed class AudioSource : Behaviour {
		float from, pausedAt = -1;
		bool on;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public float pitch { get; set; } = 1;
		public bool loop { get; set; }
		public float spatialBlend { get; set; }
		public float panStereo { get; set; }
		public float minDistance { get; set; } = 1;
		public float maxDistance { get; set; } = 500;
		public AudioRolloffMode rolloffMode { get; set; }
		public bool isPlaying => on && pausedAt < 0 && clip != null && (loop || Time.clock - from < clip.length);
		public float time => pausedAt >= 0 ? pausedAt - from : isPlaying ? (Time.clock - from) % clip.length : 0;
		public void Play() { from = pausedAt < 0 ? Time.clock : from + Time.clock - pausedAt; pausedAt = -1; on = true; }
		public void Pause() { if (isPlaying) pausedAt = Time.clock; }
		public void UnPause() { if (pausedAt >= 0) Play(); }
		public void Stop() { on = false; pausedAt = -1; }
	}
}

namespace UnityEngine.Audio {
	public class AudioMixerSnapshot : Object {
		public void TransitionTo(float timeToReach) { }
	}
}
