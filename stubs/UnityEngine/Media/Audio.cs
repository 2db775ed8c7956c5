// Stand-in for UnityEngine's AudioSource and AudioClip (values kept, play state timed in game time, no sound).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; private set; }

		// How the host or a test makes a blank clip of a given length.
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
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

		// Seconds into the clip: game time since Play, scaled by pitch, wrapped when looping; 0 when not playing.
		public float time
		{
			get
			{
				if (!isPlaying) return 0f;
				float t = (Time.time - startedAt) * Mathf.Abs(pitch);
				return loop && clip.length > 0f ? t % clip.length : t;
			}
			set { playFrom = value; if (playing) startedAt = Time.time - (pitch != 0f ? value / Mathf.Abs(pitch) : 0f); }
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

		float playFrom; // the time last set: the next Play starts there (time = x; Play())
		public void Play() { playing = true; startedAt = Time.time - (pitch != 0f ? playFrom / Mathf.Abs(pitch) : 0f); playFrom = 0f; }
		public void Stop() { playing = false; playFrom = 0f; }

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
