/*
 * Debug overlay for texture mip streaming. Each OnGUI call draws status lines in a 40-point label
 * font and restores the old size afterwards. ShowText moves the next line down by the font size
 * plus 5. The lines show whether streaming is supported and active, the texture counts, and the
 * desired, total and budget memory in megabytes.
 */
using UnityEngine;

public class Info_TextureStreaming : MonoBehaviour
{
	private Rect TextRect;

	public float X = 10f;

	public float Y = 20f;

	public int MemoryBudgetPercentThreshold = 80;

	public int TextureStreamingPercentThreshold = 50;

	public static bool isUsedStream
	{
		get
		{
			return SystemInfo.supportsMipStreaming && QualitySettings.streamingMipmapsActive;
		}
	}

	public void Start()
	{
	}

	/// <summary>
	/// Divides bytes by 1048576 and keeps one decimal, so 1572864 bytes becomes "1.5M".
	/// </summary>
	public string HumanReadableSize(ulong size)
	{
		return string.Format("{0:0.0}M", (float)size / 1048576f);
	}

	private void ShowText(string text)
	{
		float num = (float)(GUI.skin.label.fontSize + 5);
		GUI.Label(TextRect, text);
		TextRect.y += num;
	}

	public void OnGUI()
	{
		int fontSize = GUI.skin.label.fontSize;
		GUI.skin.label.fontSize = 40;
		TextRect = new Rect(X, Y, (float)Screen.width - X, (float)Screen.height - Y);
		if (!SystemInfo.supportsMipStreaming)
		{
			ShowText("Texture streaming unsupported");
		}
		// This check runs on its own, so an unsupported device can show both the "unsupported" and
		// the "disabled" lines.
		if (!QualitySettings.streamingMipmapsActive)
		{
			ShowText("Texture streaming disabled");
		}
		else if (QualitySettings.streamingMipmapsMemoryBudget == 0f)
		{
			ShowText("No texture streaming budget");
		}
		else if (Texture.totalTextureMemory == 0uL)
		{
			ShowText("No texture memory needed");
		}
		// The quality setting holds the budget in megabytes, so it is converted to bytes here for
		// HumanReadableSize.
		ulong num = (ulong)(1048576f * QualitySettings.streamingMipmapsMemoryBudget);
		ShowText("count " + (Texture.nonStreamingTextureCount + Texture.streamingTextureCount) + " NonStream " + Texture.nonStreamingTextureCount);
		ShowText("use " + HumanReadableSize(Texture.desiredTextureMemory) + " total " + HumanReadableSize(Texture.totalTextureMemory) + " Budget " + HumanReadableSize(num) + " Textures");
		if (Texture.streamingTextureLoadingCount > 0 || Texture.streamingTexturePendingLoadCount > 0)
		{
			ShowText("load count " + Texture.streamingTextureLoadingCount + " pending " + Texture.streamingTexturePendingLoadCount);
		}
		GUI.skin.label.fontSize = fontSize;
	}
}
