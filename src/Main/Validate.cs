/*
 * Runs startup checks of the device and install. DoValidateArrayTexture creates a small two-slice
 * array render texture, clears it to red and then to blue through a command buffer, reads it back
 * and compares the averaged color. A failure is logged and, outside the editor, reported to
 * Analytics. The OBB check reads a marker text asset on Android and, when it is absent, asks the
 * user whether to open the application's website.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;
using UnityEngine.Analytics;

public class Validate
{
	internal static bool DoValidateArrayTexture()
	{
		// iPhone players skip the test and are reported as passing.
		if (Application.platform == RuntimePlatform.IPhonePlayer) 
		{
			return true;
		}
		RenderTexture tex = new RenderTexture(32, 32, 16, RenderTextureFormat.ARGB32);
		tex.name = "DoValidateArrayTexture";
		tex.dimension = TextureDimension.Tex2DArray;
		tex.volumeDepth = 2;
		tex.DiscardContents (false, true);

		if (!tex.Create()) 
		{
			Debug.LogError("Fail to create Tex2DArray, with format " + tex.format);
			return false;
		}

		CommandBuffer buff = new CommandBuffer();
		buff.name = "DoValidateArrayTexture buff";
		Texture2D virtualPhoto = new Texture2D (tex.width, tex.height, TextureFormat.ARGB32, false);

		bool r = ValidateColor (new Vector3 (1, 0, 0), buff, tex, virtualPhoto);
		// The blue check runs only when the red one has passed.
		r = r && ValidateColor (new Vector3 (0, 0, 1), buff, tex, virtualPhoto);

		Object.Destroy(tex);
		Object.Destroy(virtualPhoto);

		return r;
	}

	static bool ValidateColor(Vector3 baseVal, CommandBuffer buff, RenderTexture texture, Texture2D virtualPhoto)
	{
		// Only mip 0 and slice 0 of the array are set as the target.
		buff.SetRenderTarget(texture.colorBuffer, texture.depthBuffer, 0, CubemapFace.Unknown, 0);
		buff.ClearRenderTarget(true, true, new Color(baseVal.x, baseVal.y, baseVal.z, 1f));
		
		Graphics.ExecuteCommandBuffer(buff);
		
		buff.Clear();
		RenderTexture oldrt = RenderTexture.active;
		RenderTexture.active = texture;
		virtualPhoto.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
		RenderTexture.active = oldrt;
		
		Vector3 v = Vector3.zero;
		float count = 0;
		for (int y=0; y<texture.height; y++) 
		{
			for (int x=0; x<texture.width; x++) 
			{
				Color c = virtualPhoto.GetPixel(x, y);
				v.x += c.r;
				v.y += c.g;
				v.z += c.b;
				count++;
			}
		}

		// Averages the 32x32 = 1024 pixels read back. The test passes when this mean lies within
		// 0.1 of the requested color; for example, red read back as (0.95, 0, 0) is 0.05 away and
		// passes.
		v /= count;
		float dLen = Vector3.Distance (baseVal, v);

		if (dLen < 0.1f) 
		{
			return true;
		}

		if (!Application.isEditor) 
		{
			Analytics.CustomEvent ("Validates", new Dictionary<string, object> 
			                                    { 
				{"ArrayTextureFail_v2", 1}
			});
		}
		Debug.Log ("baseVal " + baseVal + " ResultImg " + v + " diffLen " + dLen);
		Debug.LogError ("ValidateFail - ArrayTexture: baseVal " + baseVal + " ResultImg " + v + " diffLen " + dLen);
		return false;
	}

	internal static bool isObbExits()
	{
		if (Platform.isAndroid()) 
		{
			TextAsset f = Resources.Load("check_obb_file") as TextAsset;
			string data = f ? f.text : "";
			Debug.Log ("isObbExits, check_obb_file: " + data);
			return data == "obb_is_exits";
		}

		// Non-Android platforms always pass.
		return true;
	}

	internal static void ValidateAndroidOBB()
	{
		if (Platform.isAndroid()) 
		{
			if (!isObbExits())
			{
				AskBoxUI.Show("obb_not_found", (me)=>
				            {
					if (me.isYes) 
					{
						GameType.openApplicationWebSite();
					}
				}
				);
			}
		}
	}

	internal class Bugs
	{
		internal int bugsCount;
		internal List<string> paths = new List<string>();
		public void Finish()
		{
		}
	}
}
