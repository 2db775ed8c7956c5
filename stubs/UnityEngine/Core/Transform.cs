// Stand-in for UnityEngine.Transform: hierarchy and local/world position, rotation and scale (TRS chain).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform parentTr;
		internal List<Transform> children = new List<Transform>();
		Vector3 lp, ls = Vector3.one;
		Quaternion lr = Quaternion.identity;

		public Vector3 localPosition { get => lp; set => lp = value; }
		public Quaternion localRotation { get => lr; set => lr = value.normalized; }
		public Vector3 localScale { get => ls; set => ls = value; }

		public Vector3 position
		{
			get => parentTr == null ? lp : parentTr.TransformPoint(lp);
			set => lp = parentTr == null ? value : parentTr.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => parentTr == null ? lr : parentTr.rotation * lr;
			set => localRotation = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		/// <summary>
		/// Scales multiply axis by axis and ignore rotations, while Unity derives lossyScale from
		/// the world matrix, so the two differ under a rotated, non-uniformly scaled parent.
		/// </summary>
		public Vector3 lossyScale => parentTr == null ? ls : Vector3.Scale(parentTr.lossyScale, ls);
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public Matrix4x4 localToWorldMatrix => parentTr == null ? Matrix4x4.TRS(lp, lr, ls) : parentTr.localToWorldMatrix * Matrix4x4.TRS(lp, lr, ls);
		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		public Vector3 TransformPoint(Vector3 p)
		{
			var v = lr * Vector3.Scale(ls, p) + lp;
			return parentTr == null ? v : parentTr.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var v = Quaternion.Inverse(lr) * ((parentTr == null ? p : parentTr.InverseTransformPoint(p)) - lp);
			return new Vector3(Div(v.x, ls.x), Div(v.y, ls.y), Div(v.z, ls.z));
		}
		static float Div(float a, float b) => b == 0f ? 0f : a / b;
		public Vector3 TransformDirection(Vector3 d) => rotation * d;

		public void SetPositionAndRotation(Vector3 pos, Quaternion rot)
		{
			position = pos;
			rotation = rot;
		}
		public void LookAt(Transform target) => LookAt(target.position);
		public void LookAt(Vector3 worldPosition)
		{
			var dir = worldPosition - position;
			if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, Vector3.up);
		}
		public void Rotate(Vector3 axis, float angle) => localRotation = lr * Quaternion.AngleAxis(angle, axis);

		// ---- hierarchy ----
		public Transform parent { get => parentTr; set => SetParent(value, true); }
		internal Transform root => parentTr == null ? this : parentTr.root;
		public int childCount => children.Count;
		/// <summary>
		/// An index out of range throws ArgumentOutOfRangeException here, while Unity throws
		/// UnityException ("Transform child out of bounds").
		/// </summary>
		public Transform GetChild(int index) => children[index];

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentTr || destroyed) return;
			for (var t = p; t != null; t = t.parentTr) if (t == this) return;
			Vector3 wp = position, wsc = lossyScale;
			Quaternion wr = rotation;
			var oldRoot = root.go;
			if (parentTr != null) parentTr.children.Remove(this);
			parentTr = p;
			if (p != null) p.children.Add(this);
			go.MoveToScene(p == null ? oldRoot.sceneData : p.root.go.sceneData, p == null ? oldRoot.isAsset : p.root.go.isAsset);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				var ps = p == null ? Vector3.one : p.lossyScale;
				ls = new Vector3(Div(wsc.x, ps.x), Div(wsc.y, ps.y), Div(wsc.z, ps.z));
			}
			go.Activate();
		}

		/// <summary>
		/// Every root object reports sibling index 0, and SetSiblingIndex ignores roots, while in
		/// Unity roots have an order within their scene that these methods read and change.
		/// </summary>
		public int GetSiblingIndex() => parentTr == null ? 0 : parentTr.children.IndexOf(this);
		public void SetSiblingIndex(int index)
		{
			if (parentTr == null) return;
			var list = parentTr.children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public Transform Find(string path)
		{
			var t = this;
			foreach (var part in path.Split('/'))
			{
				t = t.children.Find(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		// Puts another Transform (e.g. a RectTransform) in this one's place, keeping locals, parent and children.
		internal void ReplaceBy(Transform nt)
		{
			nt.lp = lp; nt.lr = lr; nt.ls = ls;
			nt.parentTr = parentTr;
			if (parentTr != null) parentTr.children[parentTr.children.IndexOf(this)] = nt;
			nt.children = children;
			foreach (var c in children) c.parentTr = nt;
			children = new List<Transform>();
			parentTr = null;
			nt.go = go;
			go.components[go.components.IndexOf(this)] = nt;
			go.tr = nt;
			destroyed = true;
		}
	}
}
