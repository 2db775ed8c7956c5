// Stand-in for UnityEngine's RectTransformUtility: screen point to a rect's local point, and hit test.
// Without a camera (screen-space overlay) world units are screen pixels; with one, the camera's ray meets the rect's plane.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Canvas.PlaceRoots(rect);
			Vector3 world = screenPoint;
			if (cam != null)
			{
				var ray = cam.ScreenPointToRay(screenPoint);
				if (!new Plane(rect.rotation * Vector3.back, rect.position).Raycast(ray, out float d)) return false;
				world = ray.GetPoint(d);
			}
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p)) return false;
			var r = rect.rect;
			return p.x >= r.x && p.y >= r.y && p.x <= r.x + r.width && p.y <= r.y + r.height;
		}
	}
}
