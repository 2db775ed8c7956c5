using UnityEngine;

/// <summary>
/// A far object drawn as a picture. Its DistanceWorker says when it is seen (ChangeVisible), how opaque it is (UpdateImposter)
/// and when it moved (UpBounds), from the distance thread too; ImposterManager, on the main thread, gives it a slot of
/// 32 px cells in the ImposterAtlas (the pasted_* fields, set by the atlas) and draws the object into it.
/// </summary>
public class ImposterJob
{
	internal const int cellSize = 32;

	internal Renderer[] renderers;
	internal float opacity = 1;
	internal volatile bool visible;
	internal volatile bool needUpBounds = true;
	internal bool needRender = true;
	internal Vector3 boundsSize;

	internal bool pasted;
	internal ImposterAtlas.FillMapByTexture pasted_tex;
	internal int pasted_sliceIdx;
	internal int pasted_x;
	internal int pasted_y;
	internal int pasted_size_w;
	internal int pasted_size_h;
	internal int texSizeW = cellSize;
	internal int texSizeH = cellSize;
	internal float tw;
	internal float th;
	internal float tx;
	internal float ty;

	internal ImposterJob(Renderer[] setRenderers)
	{
		renderers = setRenderers;
		ImposterManager.jobs.Add(this);
	}

	internal void ChangeVisible(bool setVisible)
	{
		visible = setVisible;
		needRender = true;
	}

	internal void UpBounds()
	{
		needUpBounds = true;
	}

	internal void UpdateImposter(float setOpacity, ref int calculateMinMaxCount)
	{
		opacity = setOpacity;
		if (needUpBounds)
		{
			calculateMinMaxCount++;
		}
	}

	internal void UpdateOnMainThread(ImposterAtlas atlas)
	{
		if (!visible)
		{
			if (pasted)
			{
				atlas.UnPast(this);
			}
			return;
		}
		if (needUpBounds)
		{
			needUpBounds = false;
			CalculateBounds();
		}
		if (!atlas.CheckJunk(this))
		{
			return;
		}
		if (needRender)
		{
			Render(atlas);
		}
	}

	private void CalculateBounds()
	{
		boundsSize = Vector3.zero;
		for (int i = 0; i < renderers.Length; i++)
		{
			if (renderers[i])
			{
				boundsSize = Vector3.Max(boundsSize, renderers[i].bounds.size);
			}
		}
		float w = Mathf.Max(boundsSize.x, boundsSize.z);
		texSizeW = SizeToPixels(w);
		texSizeH = SizeToPixels(boundsSize.y);
		needRender = true;
	}

	private static int SizeToPixels(float metres)
	{
		int cells = (int)System.Math.Ceiling(metres * ImposterManager.texelsPerMeter / cellSize);
		return Mathf.Clamp(cells, 1, 8) * cellSize;
	}

	private void Render(ImposterAtlas atlas)
	{
		needRender = false;
		var buff = pasted_tex.GetCommandBuffer();
		buff.SetViewport(new Rect(pasted_x * cellSize, atlas.usedSize - (pasted_y + pasted_size_h) * cellSize, pasted_size_w * cellSize, pasted_size_h * cellSize));
		buff.ClearRenderTarget(true, true, new Color(0, 0, 0, 0), 1);
		for (int i = 0; i < renderers.Length; i++)
		{
			var r = renderers[i];
			var mf = r ? r.GetComponent<MeshFilter>() : null;
			if (!mf || !mf.sharedMesh)
			{
				continue;
			}
			var mats = r.sharedMaterials;
			for (int sub = 0; sub < mf.sharedMesh.subMeshCount && sub < mats.Length; sub++)
			{
				buff.DrawMesh(mf.sharedMesh, r.transform.localToWorldMatrix, mats[sub], sub);
			}
		}
	}
}
