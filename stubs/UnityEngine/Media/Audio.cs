// Stand-in for UnityEngine's AudioSource and AudioClip (values kept, play state timed in game time, no sound).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length => frequency > 0 ? (float)samples / frequency : 0f;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
	}

	public class AudioSource : Behaviour
	{
		bool playing;
		float startedAt;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public float maxDistance { get; set; } = 500f;
		public bool playOnAwake { get; set; } = true;

		// Seconds into the clip: game time since Play, scaled by pitch, wrapped when looping.
		public float time
		{
			get
			{
				if (!playing) return 0f;
				float t = (Time.time - startedAt) * Mathf.Abs(pitch);
				float len = clip ? clip.length : 0f;
				return loop && len > 0f ? t % len : Mathf.Min(t, len);
			}
			set
			{
				float p = Mathf.Abs(pitch) > 0f ? Mathf.Abs(pitch) : 1f;
				startedAt = Time.time - value / p;
			}
		}

		public bool isPlaying
		{
			get
			{
				if (!playing || clip == null) return false;
				if (loop) return true;
				return (Time.time - startedAt) * Mathf.Abs(pitch) < clip.length;
			}
		}

		public void Play() { playing = true; startedAt = Time.time; }
		public void Stop() => playing = false;

		// Unity plays a playOnAwake source when it becomes enabled and active, and stops it when it is disabled.
		internal override void Refresh()
		{
			bool was = running;
			base.Refresh();
			if (!was && running && playOnAwake && clip != null) Play();
			else if (was && !running) Stop();
		}
	}
}
