// Stand-in for UnityEngine's RectTransform: rect worked out from the parent rect, anchors, sizeDelta and pivot.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f);

		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		// Changing anchors or pivot keeps anchoredPosition (the object moves), as in Unity.
		public Vector2 anchorMin { get => aMin; set { var p = anchoredPosition; aMin = value; anchoredPosition = p; } }
		public Vector2 anchorMax { get => aMax; set { var p = anchoredPosition; aMax = value; anchoredPosition = p; } }
		public Vector2 pivot { get => piv; set { var p = anchoredPosition; piv = value; anchoredPosition = p; } }

		// The pivot's place relative to the anchor reference point; kept in localPosition.
		public Vector2 anchoredPosition
		{
			get { var l = localPosition; var r = AnchorRef(); return new Vector2(l.x - r.x, l.y - r.y); }
			set { var l = localPosition; var r = AnchorRef(); localPosition = new Vector3(value.x + r.x, value.y + r.y, l.z); }
		}

		public Vector2 offsetMin
		{
			get => anchoredPosition - sizeDelta * piv;
			set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += d * (Vector2.one - piv); }
		}
		public Vector2 offsetMax
		{
			get => anchoredPosition + sizeDelta * (Vector2.one - piv);
			set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += d * piv; }
		}

		public Rect rect
		{
			get
			{
				Vector2 size;
				if (Canvas.IsScreenRoot(this)) size = new Vector2(Screen.width, Screen.height);
				else if (parent is RectTransform p) { var pr = p.rect; size = new Vector2(pr.width, pr.height) * (aMax - aMin) + sizeDelta; }
				else size = sizeDelta;
				return new Rect(-piv.x * size.x, -piv.y * size.y, size.x, size.y);
			}
		}

		Vector2 AnchorRef()
		{
			if (!(parent is RectTransform p)) return Vector2.zero;
			var pr = p.rect;
			return new Vector2(pr.x + pr.width * Mathf.Lerp(aMin.x, aMax.x, piv.x), pr.y + pr.height * Mathf.Lerp(aMin.y, aMax.y, piv.y));
		}

		// World corners: bottom-left, top-left, top-right, bottom-right. A screen-space root canvas
		// sits at the screen's centre with scale 1, so world units are screen pixels.
		public void GetWorldCorners(Vector3[] corners)
		{
			Canvas.PlaceRoots(this);
			var r = rect;
			corners[0] = TransformPoint(new Vector3(r.x, r.y, 0));
			corners[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0));
			corners[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0));
			corners[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0));
		}
	}
}
