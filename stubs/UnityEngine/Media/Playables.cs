// Stand-in for UnityEngine.Playables' PlayableDirector (play state and time kept, in game time; nothing is played).
namespace UnityEngine.Playables
{
	public enum PlayState { Paused = 0, Playing = 1 }

	public class PlayableDirector : Behaviour
	{
		bool playing;
		float startedAt;
		double heldTime;

		// The timeline's length in seconds (no timeline asset is loaded, so it is what the host or a test sets).
		public double duration { get; set; }

		// Plays from the current time; stops by itself once the duration has passed.
		public PlayState state => playing && time < duration ? PlayState.Playing : PlayState.Paused;
		public double time
		{
			get => playing ? heldTime + (Time.time - startedAt) : heldTime;
			set { heldTime = value; startedAt = Time.time; }
		}

		public void Play() { if (!playing) { playing = true; startedAt = Time.time; } }
		public void Stop() { playing = false; heldTime = 0; }
	}
}
