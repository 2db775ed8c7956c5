// Stand-in for Final IK's AimIK, FullBodyBipedIK and HandPoser components: value holders, no solving or posing.
using UnityEngine;

namespace RootMotion.FinalIK
{
	[System.Serializable]
	public class IKEffector
	{
		public Transform target;
		public float positionWeight, rotationWeight;
	}

	[System.Serializable]
	public class IKSolverFullBodyBiped
	{
		public float IKPositionWeight = 1f;
		/// <summary>
		/// Plain fields in this stub; in Final IK these are read from the solver's effector array.
		/// </summary>
		public IKEffector leftHandEffector = new IKEffector(), rightHandEffector = new IKEffector(), bodyEffector = new IKEffector();
	}

	[System.Serializable]
	public class IKSolverAim
	{
		public float IKPositionWeight = 1f;
		public Transform target, transform;
		public Vector3 axis = Vector3.forward;
	}

	public class FullBodyBipedIK : MonoBehaviour
	{
		public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();
	}

	public class AimIK : MonoBehaviour
	{
		public IKSolverAim solver = new IKSolverAim();
	}

	public class HandPoser : MonoBehaviour
	{
		public Transform poseRoot;
		public float weight = 1f;
	}
}
