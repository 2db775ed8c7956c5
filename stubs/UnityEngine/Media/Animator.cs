// Stand-in for UnityEngine's Animator (parameters, played states and layer weights kept; bones are not animated).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
	public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

	public struct AnimatorStateInfo
	{
		internal int fullPathHash;
		internal float startedAt, length;

		public int shortNameHash { get; internal set; }
		public float normalizedTime { get; internal set; }
		public bool IsName(string name)
		{
			int h = Animator.StringToHash(name);
			return h != 0 && (h == shortNameHash || h == fullPathHash);
		}
	}

	public class StateMachineBehaviour : Object
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class Animator : Behaviour
	{
		// One table for every parameter kind (float, int, bool, trigger), by name hash. Readonly: a clone starts fresh.
		readonly Dictionary<int, float> values = new Dictionary<int, float>();
		readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();
		readonly Dictionary<int, float> weights = new Dictionary<int, float>();
		readonly List<string> layers = new List<string> { "Base Layer" };

		public bool applyRootMotion { get; set; }
		public AnimatorCullingMode cullingMode { get; set; }
		public AnimatorUpdateMode updateMode { get; set; }
		public Vector3 deltaPosition { get; private set; }
		public Quaternion deltaRotation => Quaternion.identity;

		// The controller's clips are blank placeholders; what they give is root motion: forward along the
		// animator's transform, the float parameter rootSpeedParameter times rootSpeed metres a second (set where
		// the prefab is laid), and a playing state's moves. Each fixed step the root moves and OnAnimatorMove is sent.
		public string rootSpeedParameter;
		public float rootSpeed;

		// The controller's states that carry behaviours (set where the prefab is laid): one is entered while its
		// parameter has its value (an int; a bool on is 1), becomes its layer's current state (under its name, else
		// its parameter's), sends OnStateUpdate each step with its clip's normalized time, and is left at the clip's
		// end (exitAtEnd) or when the parameter changes.
		[System.Serializable]
		public class State
		{
			public string name;
			public string param;
			public int value = 1;
			public int layer;
			public float length = 1f;
			public bool exitAtEnd;
			public StateMachineBehaviour[] behaviours = new StateMachineBehaviour[0];
			// The clip's root motion: the root's moves over equal parts of the clip, in metres (right, up, forward).
			public Vector3[] moves = new Vector3[0];
			internal bool on;
			internal float startedAt;
		}
		public List<State> controllerStates = new List<State>();
		// Each animator plays its own copies of its states' behaviours (as Unity makes them per animator).
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<State, Animator> owners = new System.Runtime.CompilerServices.ConditionalWeakTable<State, Animator>();

		public Animator() => EngineLoop.FixedStepped += Step;

		void StepStates()
		{
			foreach (var st in controllerStates)
			{
				if (!owners.TryGetValue(st, out var owner))
				{
					owners.Add(st, this);
					st.behaviours = System.Array.ConvertAll(st.behaviours, b => (StateMachineBehaviour)Instantiate(b));
				}
				string name = st.name ?? st.param;
				var info = new AnimatorStateInfo { shortNameHash = StringToHash(name), length = st.length, startedAt = st.startedAt, normalizedTime = (Time.time - st.startedAt) / st.length };
				bool at = GetInteger(st.param) == st.value;
				if (!st.on && at)
				{
					st.on = true; info.startedAt = st.startedAt = Time.time; info.normalizedTime = 0f;
					states[st.layer] = info;
					foreach (var b in st.behaviours) b.OnStateEnter(this, info, st.layer);
				}
				else if (st.on && (st.exitAtEnd ? info.normalizedTime >= 1f : !at))
				{
					st.on = false;
					if (states.TryGetValue(st.layer, out var cur) && cur.shortNameHash == info.shortNameHash) states.Remove(st.layer);
					foreach (var b in st.behaviours) b.OnStateExit(this, info, st.layer);
				}
				else if (st.on)
					foreach (var b in st.behaviours) b.OnStateUpdate(this, info, st.layer);
			}
		}

		void Step(float dt)
		{
			if (destroyed) { EngineLoop.FixedStepped -= Step; return; }
			if (isActiveAndEnabled) StepStates();
			if (!isActiveAndEnabled || !applyRootMotion || rootSpeedParameter == null) return;
			Vector3 v = Vector3.forward * (GetFloat(rootSpeedParameter) * rootSpeed);
			foreach (var st in controllerStates)
				if (st.on && st.moves.Length > 0)
					v += st.moves[Mathf.Clamp((int)((Time.time - st.startedAt) / st.length * st.moves.Length), 0, st.moves.Length - 1)] * (st.moves.Length / st.length);
			deltaPosition = transform.rotation * v * dt;
			gameObject.SendMessage("OnAnimatorMove", null, SendMessageOptions.DontRequireReceiver);
		}

		// CRC-32 of the UTF-8 name: the same number for the same name on every run.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return (int)~crc;
		}

		float Get(int id) => values.TryGetValue(id, out float v) ? v : 0f;
		public void SetFloat(string name, float value) => values[StringToHash(name)] = value;
		public void SetFloat(int id, float value) => values[id] = value;
		public float GetFloat(string name) => Get(StringToHash(name));
		public float GetFloat(int id) => Get(id);
		public void SetInteger(string name, int value) => values[StringToHash(name)] = value;
		public void SetInteger(int id, int value) => values[id] = value;
		public int GetInteger(string name) => (int)Get(StringToHash(name));
		public int GetInteger(int id) => (int)Get(id);
		public void SetBool(string name, bool value) => values[StringToHash(name)] = value ? 1f : 0f;
		public void SetBool(int id, bool value) => values[id] = value ? 1f : 0f;
		public bool GetBool(string name) => Get(StringToHash(name)) != 0f;
		public bool GetBool(int id) => Get(id) != 0f;

		// The state becomes current at once (no transitions); its normalized time counts seconds since (length 1).
		public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
		{
			string shortName = stateName.Substring(stateName.LastIndexOf('.') + 1);
			int l = layer < 0 ? 0 : layer;
			string layerName = l < layers.Count ? layers[l] : "";
			states[l] = new AnimatorStateInfo
			{
				shortNameHash = StringToHash(shortName), fullPathHash = StringToHash(layerName + "." + shortName),
				length = 1f, startedAt = Time.time - (float.IsInfinity(normalizedTime) ? 0f : normalizedTime),
			};
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (!states.TryGetValue(layerIndex, out var s)) return default;
			s.normalizedTime = (Time.time - s.startedAt) / s.length;
			return s;
		}
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;

		// Moves the played states on by deltaTime.
		public void Update(float deltaTime)
		{
			foreach (int l in new List<int>(states.Keys))
			{
				var s = states[l];
				s.startedAt -= deltaTime;
				states[l] = s;
			}
		}

		// Layers are known by name in the order first asked for, after "Base Layer" (index 0).
		public int GetLayerIndex(string layerName)
		{
			if (!layers.Contains(layerName)) layers.Add(layerName);
			return layers.IndexOf(layerName);
		}
		public float GetLayerWeight(int layerIndex) => weights.TryGetValue(layerIndex, out float w) ? w : layerIndex == 0 ? 1f : 0f;
		public void SetLayerWeight(int layerIndex, float weight) => weights[layerIndex] = weight;

		// The descendant named as the bone (or "prefix:Bone"), else null.
		public Transform GetBoneTransform(HumanBodyBones humanBoneId) => FindBone(transform, humanBoneId.ToString());

		static Transform FindBone(Transform t, string bone)
		{
			for (int i = 0; i < t.childCount; i++)
			{
				Transform c = t.GetChild(i);
				if (c.name == bone || c.name.EndsWith(":" + bone)) return c;
				Transform found = FindBone(c, bone);
				if (found != null) return found;
			}
			return null;
		}

		// No controller asset is loaded, so there are no state machine behaviours.
		public T[] GetBehaviours<T>() where T : StateMachineBehaviour => new T[0];
	}

	// Unity's humanoid bones, in Unity's order.
	public enum HumanBodyBones
	{
		Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
		LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
		LeftToes, RightToes, LeftEye, RightEye, Jaw,
		LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal, LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
		LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal, LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
		LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
		RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
		RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal, RightRingIntermediate, RightRingDistal,
		RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
		UpperChest, LastBone,
	}
}
