// Stand-in for UnityEngine's ParticleSystem (play state and module values kept; no particles are simulated).
namespace UnityEngine
{
	public struct MinMaxGradient
	{
		public Color color { get; set; }
		public MinMaxGradient(Color color) { this.color = color; }
	}

	public class ParticleSystem : Component
	{
		// Module values live here; the module structs read and write them through their system, as in Unity.
		internal MinMaxGradient startColorValue = new MinMaxGradient(Color.white);
		internal bool loopValue = true, emissionEnabled = true;
		internal float durationValue = 5f;
		bool playing;
		float startedAt;

		public struct MainModule
		{
			readonly ParticleSystem ps;
			internal MainModule(ParticleSystem ps) { this.ps = ps; }
			public MinMaxGradient startColor { get => ps.startColorValue; set => ps.startColorValue = value; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem ps;
			internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
			public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
		}

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);

		// The old (pre-module) members the project still uses.
		public Color startColor { get => startColorValue.color; set => startColorValue = new MinMaxGradient(value); }
		public bool loop { get => loopValue; set => loopValue = value; }
		public bool enableEmission { get => emissionEnabled; set => emissionEnabled = value; }

		// Playing from Play until Stop, or until the duration passes in game time when not looping.
		bool Running => playing && (loopValue || Time.time - startedAt < durationValue);
		bool Emitting => Running && emissionEnabled && gameObject.activeInHierarchy;
		// No particles are made: one stands for "emitting now", none otherwise.
		public int particleCount => Emitting ? 1 : 0;
		public bool IsAlive() => Emitting;

		public void Play() => Play(true);
		public void Play(bool withChildren)
		{
			if (!Running) { playing = true; startedAt = Time.time; }
			if (withChildren) foreach (var c in Children()) c.Play(false);
		}
		public void Stop() => Stop(true);
		public void Stop(bool withChildren)
		{
			playing = false;
			if (withChildren) foreach (var c in Children()) c.Stop(false);
		}
		// Nothing to fast-forward: the system is left stopped until the next Play, as Unity leaves it paused.
		public void Simulate(float t) => Simulate(t, true);
		public void Simulate(float t, bool withChildren)
		{
			playing = false;
			if (withChildren) foreach (var c in Children()) c.Simulate(t, false);
		}

		System.Collections.Generic.IEnumerable<ParticleSystem> Children()
		{
			foreach (var c in GetComponentsInChildren<ParticleSystem>(true)) if (c != this) yield return c;
		}
	}
}
