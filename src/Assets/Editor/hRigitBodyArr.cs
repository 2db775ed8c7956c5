using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class hRigitBodyArr:MonoBehaviour
{
	public List<Rigidbody> all = new List<Rigidbody>();
	public List<Rigidbody> sleep = new List<Rigidbody>();
	public List<Rigidbody> active = new List<Rigidbody>();
	public List<Rigidbody> kineatic = new List<Rigidbody>();

#if UNITY_EDITOR
	[UnityEditor.CustomEditor(typeof(hRigitBodyArr))]
	private class hRigitBodyArrEditor : UnityEditor.Editor
	{
		public override void OnInspectorGUI()
		{
			DrawDefaultInspector();
			((hRigitBodyArr)target).OnInspectorGUI();
		}
	}
#endif

	private void OnInspectorGUI()
	{
		if (GUILayout.Button("Update List"))
		{
			Rigidbody[] all2  = (Rigidbody[])Object.FindObjectsOfType(typeof(Rigidbody));
			this.all.Clear();
			this.sleep.Clear();
			active.Clear();
			kineatic.Clear();
			foreach (Rigidbody rigidbody in all2.Where(rigidbody1 => rigidbody1.gameObject.activeInHierarchy))
			{
				this.all.Add(rigidbody);
			}

			foreach (Rigidbody rigidbody in this.all)
			{
				if (rigidbody.isKinematic)
				{
					kineatic.Add(rigidbody);
					continue;
				}

				if (rigidbody.IsSleeping())
				{
					this.sleep.Add(rigidbody);
					continue;
				}

				this.active.Add(rigidbody);
			}
		}
	}
}
