/*
 * Binds a named texture resource to a RawImage. The texture is loaded synchronously the first time
 * Update runs after each release, and later frames do nothing until UnloadTexture clears the item.
 * Each acquisition adds one reference, and each UnloadTexture call removes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadTextureFromResource : MonoBehaviour 
{
	public string loadTextureName;
	public bool unloadWhenDisable;
	public bool disableRawImageTextureNull;
	ResourceLoading.Item resourceItem;

	void Update()
	{
		if (resourceItem == null) 
		{
			resourceItem = ResourceLoading.GetItem(loadTextureName);
			resourceItem.AddRef();
			resourceItem.Load();
			
			Texture2D tex = resourceItem.obj as Texture2D;

			
			RawImage rawImage = GetComponent<RawImage>();
			if (rawImage) 
			{
				rawImage.texture = tex;
				
				// With no texture, the image is hidden only when disableRawImageTextureNull is
				// set; otherwise its enabled state is left as it was.
				if (tex) 
				{
					rawImage.enabled = true;
				}
				else
				if (disableRawImageTextureNull) 
				{
					rawImage.enabled = false;
				}
				
			}
		}
	}

	void OnDestroy()
	{
		UnloadTexture ();
	}

	void OnDisable()
	{
		if (unloadWhenDisable) 
		{
			UnloadTexture ();
		}
	}

	void OnEnable()
	{
		if (unloadWhenDisable) 
		{
			Update ();
		}
	}

	void UnloadTexture()
	{
		RawImage rawImage = GetComponent<RawImage>();
		if (rawImage) 
		{
			rawImage.texture = null;
			rawImage.enabled = !disableRawImageTextureNull;
		}

		resourceItem?.MinusRef ();
		resourceItem = null;
	}

	internal void SetTextureName(string setLoad)
	{
		if (loadTextureName == setLoad)
		{
			return;
		}

		UnloadTexture ();
		loadTextureName = setLoad;
		
		if (enabled && gameObject.activeInHierarchy) 
		{
			Update ();
		}
	}
}
