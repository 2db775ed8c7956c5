using UnityEngine;

// Gizmo helpers for the debug drawings of OnDrawGizmos.
public static class hGizmos
{
	// A cube turned by rot, in the current Gizmos.color.
	public static void DrawCube(Vector3 pos, Quaternion rot, Vector3 size)
	{
		Matrix4x4 was = Gizmos.matrix;
		Gizmos.matrix = Matrix4x4.TRS(pos, rot, Vector3.one);
		Gizmos.DrawCube(Vector3.zero, size);
		Gizmos.matrix = was;
	}

	// A label at tr, seen from no farther than maxDist; text labels exist only in the editor.
	public static void DrawText(string text, Transform tr, float maxDist, Color color)
	{
		if (!tr || (tr.position - hCamera.firstCamPos).magnitude > maxDist)
			return;
#if UNITY_EDITOR
		UnityEditor.Handles.color = color;
		UnityEditor.Handles.Label(tr.position, text);
#endif
	}
}
