// Stand-in for UnityEngine.Playables' PlayableDirector (play state and time kept, in game time; of the timeline's tracks
// only the activation tracks are played: each clip's object is active while the time is within the clip).
using System;
using System.Collections.Generic;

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
		// The timeline's activation clips, as the prefab holds them.
		public List<ActivationClip> activation = new List<ActivationClip>();

		// Plays from the current time; stops by itself once the duration has passed.
		public PlayState state => playing && time < duration ? PlayState.Playing : PlayState.Paused;
		public double time
		{
			get => playing ? heldTime + (Time.time - startedAt) : heldTime;
			set { heldTime = value; startedAt = Time.time; }
		}

		public void Play()
		{
			if (playing) return;
			playing = true;
			startedAt = Time.time;
			if (activation.Count > 0) EngineLoop.FrameEnded += Evaluate;
		}
		public void Stop() { playing = false; heldTime = 0; EngineLoop.FrameEnded -= Evaluate; }

		// Each frame while playing: every clip's object is switched on within its clip and off outside it.
		void Evaluate()
		{
			if (destroyed || state != PlayState.Playing) { EngineLoop.FrameEnded -= Evaluate; return; }
			double t = time;
			foreach (var clip in activation)
				if (clip.target) clip.target.SetActive(t >= clip.start && t < clip.end);
		}
	}

	// A clip of an activation track: the object bound to the track, and when the clip starts and ends (seconds).
	[Serializable]
	public class ActivationClip
	{
		public GameObject target;
		public double start, end;
	}
}
