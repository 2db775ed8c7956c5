/*
 * Keeps a list of decal items (sprite, placement, size, color) for one car and bakes them into a
 * pooled 512x512 render texture. Each item is drawn by aiming a shared static orthographic camera
 * at the car and recording the car-body submeshes into one static command buffer with a per-item
 * pooled material. The buffer is then executed at once. Draws are deferred through needDraw until
 * meshes, textures and the object are ready. Textures return to a shared free list on disable or
 * destroy. SaveLoad round-trips the items through XML.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.Rendering;

public class CarPaintItems : MonoBehaviour, SaveLoad
{
	[Serializable]
	public class Item
	{
		public Vector3 pos;

		public Vector3 rot;

		public bool isSymetry;

		public bool isFlipX;

		public bool isFlipY;

		public string spriteName;

		public CarPaintSprites.SpriteInfo spriteInfo;

		public float size_y = 1f;

		public float acpect = 1f;

		public float depth = 0.5f;

		public Color color = Color.white;

		/// <summary>
		/// Width is |size_y| times acpect, e.g. 0.5 * 2 = 1.
		/// </summary>
		public float size_x => Mathf.Abs(size_y) * acpect;

		/// <summary>
		/// Applies the Euler rotation with z negated, then turns 180° about X for a Y flip and
		/// about Y for an X flip.
		/// </summary>
		internal Quaternion getQuat => (Quaternion.Euler(rot.x, rot.y, 0f - rot.z) * Quaternion.Euler(isFlipY ? 180 : 0, isFlipX ? 180 : 0, 0f));

		internal Item(XmlElement el = null)
		{
			if (el != null)
			{
				SaveLoad(el, isSave: false);
			}
		}

		/// <summary>
		/// Compares sprite, transform, size, depth and color only; the flip and symmetry flags play
		/// no part in the result.
		/// </summary>
		internal bool isHaveChanges(Item w)
		{
			if (spriteInfo != w.spriteInfo)
			{
				return true;
			}
			if (CarMaterial.isVec3Changet(pos, w.pos))
			{
				return true;
			}
			if (CarMaterial.isVec3Changet(rot, w.rot))
			{
				return true;
			}
			if (CarMaterial.isFloatChanget(size_y, w.size_y))
			{
				return true;
			}
			if (CarMaterial.isFloatChanget(acpect, w.acpect))
			{
				return true;
			}
			if (CarMaterial.isFloatChanget(depth, w.depth))
			{
				return true;
			}
			if (CarMaterial.isColorChanget(color, w.color))
			{
				return true;
			}
			return false;
		}

		public Item Clone()
		{
			return new Item
			{
				pos = pos,
				rot = rot,
				size_y = size_y,
				depth = depth,
				color = color,
				acpect = acpect,
				isSymetry = isSymetry,
				isFlipX = isFlipX,
				isFlipY = isFlipY,
				spriteName = spriteName,
				spriteInfo = spriteInfo
			};
		}

		internal void SetInvert2Mat(Material mat)
		{
			bool flag = spriteInfo != null && spriteInfo.invert;
			mat.SetFloat("isInvert", flag ? 1 : 0);
		}

		public void SaveLoad(XmlElement xml, bool isSave)
		{
			nHelp.NowSave(xml, isSave);
			nHelp.Vec3(xml, "pos", ref pos);
			nHelp.Vec3(xml, "rot", ref rot);
			nHelp.Float(xml, "size_y", ref size_y, 1f);
			nHelp.Float(xml, "acpect", ref acpect, 1f);
			nHelp.Float(xml, "depth", ref depth, 2.5f);
			nHelp.Color(xml, "color", ref color, Color.white);
			if (isSave)
			{
				nHelp.SetString(xml, "sprite.name", spriteName);
				return;
			}
			// On load the sprite is resolved by name; an unknown name leaves spriteInfo null, and
			// DrawAll skips such items.
			spriteName = nHelp.GetString(xml, "sprite.name", "");
			spriteInfo = CarPaintSprites.me.FindSpriteByName(spriteName);
		}

		public void SetSpriteInfo(CarPaintSprites.SpriteInfo set)
		{
			spriteInfo = set;
			spriteName = ((set != null) ? set.texutreName : string.Empty);
		}
	}

	private enum CamSide
	{
		Left,
		Right,
		Hood,
		Top,
		Back,
		Forward
	}

	private const string id_matW = "matW";

	private const string id_matVP = "matVP";

	public Shader CarPaintShader;

	private static int shaderID_IsInvert;

	public List<Item> items = new List<Item>();

	public RenderTexture textureRt;

	private static int totalCreatedTextures;

	internal bool needDraw;

	public CarControl car;

	/// <summary>
	/// Render textures released by any instance go here and are reused before new ones are created.
	/// </summary>
	private static List<RenderTexture> freeTextures = new List<RenderTexture>();

	private bool wasSkinOneFrameAfterEnable;

	/// <summary>
	/// Camera, buffer and material pool are static and shared by all instances.
	/// </summary>
	private static CommandBuffer buff;

	private static Camera cam;

	private static List<Material> mats = new List<Material>();

	private static int usedMatCount;

	private bool isPringDebug;

	public void SaveLoad(XmlElement _el, bool isSave)
	{
		XmlElement xmlElement = (isSave ? nHelp.Add(_el, "CarPaint") : nHelp.Get(_el, "CarPaint"));
		if (xmlElement == null)
		{
			return;
		}
		nHelp.NowSave(xmlElement, isSave);
		if (isSave)
		{
			XmlElement obj = nHelp.Add(xmlElement, "Items");
			for (int i = 0; i < items.Count; i++)
			{
				items[i].SaveLoad(nHelp.Add(obj, "Item"), isSave);
			}
			return;
		}
		// Loading replaces every current item and releases the texture until the next draw.
		RemoveAllItemsAndReset();
		for (XmlNode xmlNode = nHelp.Get(xmlElement, "Items").FirstChild; xmlNode != null; xmlNode = xmlNode.NextSibling)
		{
			items.Add(new Item(xmlNode as XmlElement));
		}
	}

	private void OnDestroy()
	{
		UnloadRt();
	}

	private void OnDisable()
	{
		UnloadRt();
	}

	internal void UpImage()
	{
		if (isNeedUse())
		{
			DrawAll();
		}
	}

	/// <summary>
	/// Picks the car face the camera looks at. If the camera-to-car direction is over 130° from the
	/// car's up axis, the result is Top. Otherwise it compares horizontal forward vectors: 20°–150°
	/// gives Left or Right by the cross-product sign. Below that the result is Back, e.g. 10°.
	/// Above it, it is Hood when the camera is at least 1.6 above body_pos, else Forward.
	/// </summary>
	private CamSide GetCurCamSide()
	{
		Camera unityCam = CamCurrent.curView.unityCam;
		Vector3 from = car.tr_view.rotation * new Vector3(0f, 1f, 0f);
		Vector3 normalized = (car.tr_view.position - unityCam.transform.position).normalized;
		if (Vector3.Angle(from, normalized) > 130f)
		{
			return CamSide.Top;
		}
		Vector2 normalized2 = nHelp.xz(unityCam.transform.forward).normalized;
		Vector2 normalized3 = nHelp.xz(car.tr_view.forward).normalized;
		float num = Vector2.Angle(normalized2, normalized3);
		if (num > 20f && num < 150f)
		{
			if (!(nHelp.Cross(normalized2, normalized3) > 0f))
			{
				return CamSide.Right;
			}
			return CamSide.Left;
		}
		// Only angles of 20° or less reach this test, since 20°–150° already returned.
		if (num < 30f)
		{
			return CamSide.Back;
		}
		if (!(unityCam.transform.position.y - car.body_pos.y < 1.6f))
		{
			return CamSide.Hood;
		}
		return CamSide.Forward;
	}

	/// <summary>
	/// Puts a new item just outside the car's bounding box on the face picked above, pushed out by
	/// 0.05 and turned toward that face; Hood uses fixed coordinates.
	/// </summary>
	private void InitPosAndRot(Item it)
	{
		CamSide camSide = GetCurCamSide();
		AABB aABBFromCar = Cam.getAABBFromCar(car.body);
		float num = 0.05f;
		if (camSide == CamSide.Hood)
		{
			it.pos = new Vector3(0f, 0.6f, 1.54f);
			it.rot = new Vector3(90f, 180f, 0f);
		}
		else if (camSide == CamSide.Left)
		{
			it.pos = new Vector3((0f - aABBFromCar.GetHalfSize().x) - num, 0.1f, 0f);
			it.rot = new Vector3(0f, 90f, 0f);
		}
		else if (camSide == CamSide.Right)
		{
			it.pos = new Vector3(aABBFromCar.GetHalfSize().x + num, 0.1f, 0f);
			it.rot = new Vector3(0f, -90f, 0f);
		}
		else if (camSide == CamSide.Top)
		{
			it.pos = new Vector3(0f, aABBFromCar.mMaximum.y + num, 0f);
			it.rot = new Vector3(90f, 180f, -180f);
		}
		else if (camSide == CamSide.Back)
		{
			it.pos = new Vector3(0f, aABBFromCar.GetHalfSize().y * 0.5f, aABBFromCar.mMinimum.z - num);
			it.rot = new Vector3(0f, 0f, 0f);
		}
		else if (camSide == CamSide.Forward)
		{
			it.pos = new Vector3(0f, aABBFromCar.GetHalfSize().y * 0.5f, aABBFromCar.mMaximum.z + num);
			it.rot = new Vector3(0f, 180f, 0f);
		}
	}

	internal bool isNeedUse()
	{
		if (items.Count <= 0)
		{
			return false;
		}
		if (!car.isUsedInMenu && car.Dist2CamType == Control.DistType2Cam.Far_Unvisible)
		{
			return false;
		}
		return true;
	}

	public Item AddItem(CarPaintSprites.SpriteInfo setSprite)
	{
		Item item = new Item();
		InitPosAndRot(item);
		// A 250-pixel-tall texture yields a size_y of 0.5.
		item.size_y = (float)setSprite.texH / 500f;
		item.depth = 2.5f;
		item.spriteName = setSprite.texutreName;
		item.acpect = setSprite.GetSizeAcpect();
		item.spriteInfo = setSprite;
		item.color = Color.white;
		items.Add(item);
		needDraw = true;
		return item;
	}

	/// <summary>
	/// Returns the item to select next: the one that slid into the removed slot, else the new last
	/// item, else null. Removing index 2 of 3 returns items[1].
	/// </summary>
	public Item Remove(Item item)
	{
		if (item != null)
		{
			int num = items.IndexOf(item);
			items.RemoveAt(num);
			if (num >= 0 && num < items.Count)
			{
				return items[num];
			}
			if (items.Count > 0)
			{
				return items[items.Count - 1];
			}
		}
		return null;
	}

	public Item Clone(Item of)
	{
		Item item = new Item();
		item.pos = of.pos;
		item.rot = of.rot;
		item.size_y = of.size_y;
		item.acpect = of.acpect;
		item.spriteName = of.spriteName;
		item.spriteInfo = of.spriteInfo;
		item.color = of.color;
		item.isSymetry = of.isSymetry;
		item.isFlipX = of.isFlipX;
		item.isFlipY = of.isFlipY;
		item.depth = of.depth;
		// The copy goes right after the original, so it is drawn just after it.
		items.Insert(items.IndexOf(of) + 1, item);
		UpImage();
		return item;
	}

	/// <summary>
	/// Swaps with a neighbor; toEnd moves the item one slot later in the draw order, and nothing
	/// happens at either end.
	/// </summary>
	internal void Move(Item editItem, bool toEnd)
	{
		int num = items.IndexOf(editItem);
		if (toEnd)
		{
			if (num + 1 < items.Count)
			{
				Item item = items[num + 1];
				items[num + 1] = editItem;
				items[num] = item;
			}
		}
		else if (num > 0)
		{
			Item item2 = items[num - 1];
			items[num - 1] = editItem;
			items[num] = item2;
		}
	}

	/// <summary>
	/// Steps through the list with wrap-around, so next from the last item returns the first.
	/// </summary>
	internal Item SelectChange(Item editItem, bool isNext)
	{
		int num = items.IndexOf(editItem);
		if (isNext)
		{
			if (num + 1 >= items.Count)
			{
				return items[0];
			}
			return items[num + 1];
		}
		if (num <= 0)
		{
			return items[items.Count - 1];
		}
		return items[num - 1];
	}

	private void InitRenderCam()
	{
		if (!cam)
		{
			cam = new GameObject("Cam render paint")
			{
				hideFlags = HideFlags.HideAndDontSave
			}.AddComponent<Camera>();
			// The camera stays disabled with an empty culling mask; it only supplies the view and
			// projection matrices for DrawIt.
			cam.enabled = false;
			cam.orthographic = true;
			cam.clearFlags = CameraClearFlags.Nothing;
			cam.cullingMask = 0;
			cam.renderingPath = RenderingPath.Forward;
			cam.allowHDR = false;
			cam.useOcclusionCulling = false;
			buff = new CommandBuffer
			{
				name = "CarPaintItems"
			};
			shaderID_IsInvert = Shader.PropertyToID("isInvert");
		}
	}

	private bool isAllItemsTexturesLoaded()
	{
		bool result = true;
		for (int i = 0; i < items.Count; i++)
		{
			Item item = items[i];
			if (item.spriteInfo != null && !item.spriteInfo.isLoaded())
			{
				result = false;
			}
		}
		return result;
	}

	public void DrawAll()
	{
		if (NetManager.isServer)
		{
			return;
		}
		// The flag is set first so a draw blocked by any check below stays pending; it is cleared
		// only once drawing starts.
		needDraw = true;
		if (!isNeedUse() || !car.meshes_loader.isAllInited() || !base.gameObject.activeSelf || !car.tr_view.gameObject.activeSelf || !isAllItemsTexturesLoaded())
		{
			return;
		}
		needDraw = false;
		InitRenderCam();
		if (!TryGetTextureRt())
		{
			return;
		}
		buff.Clear();
		buff.SetRenderTarget(textureRt);
		// Only color is cleared, to the body color, so areas with no decal keep the plain paint.
		buff.ClearRenderTarget(clearDepth: false, clearColor: true, car.carMaterial.body.color);
		Transform transform = car.tr_view;
		buff.SetGlobalMatrix(id_matW, transform.localToWorldMatrix);
		Material carMat = car.carMaterial.body.usedMatreial;
		// The pool restarts each pass. Every item gets its own material because all draws are
		// recorded before the buffer runs.
		usedMatCount = 0;
		MeshLoadFromResources[] childs = car.meshes_loader.childs;
		isPringDebug = false;
		for (int i = 0; i < items.Count; i++)
		{
			Item item = items[i];
			if (item.spriteInfo == null)
			{
				continue;
			}
			// Fill-color items use no texture and a 100-unit box with near plane -100, so the
			// whole car gets the color.
			bool flag = item.spriteInfo.type == CarPaintSprites.TypeVinil.FillCollor;
			Material material = TakeMat();
			if (!material)
			{
				break;
			}
			if (flag)
			{
				material.mainTexture = null;
				material.mainTextureOffset = Vector2.zero;
				material.mainTextureScale = Vector2.one;
			}
			else
			{
				material.mainTexture = item.spriteInfo.texture;
				material.mainTextureOffset = Vector2.zero;
				material.mainTextureScale = Vector2.one;
			}
			material.color = item.color;
			material.SetFloat(shaderID_IsInvert, (item.spriteInfo != null && item.spriteInfo.invert) ? 1 : 0);
			cam.orthographicSize = (flag ? 100f : item.size_y);
			cam.aspect = (flag ? 1f : item.acpect);
			cam.farClipPlane = (flag ? 100f : item.depth);
			cam.nearClipPlane = (flag ? (-100) : (-1));
			cam.transform.SetPositionAndRotation(transform.position + transform.rotation * item.pos, transform.rotation * item.getQuat);
			DrawIt(item, buff, cam, childs, carMat, material);
		}
		// Runs the recorded draws immediately, so pooled materials can be reused on the next pass.
		Graphics.ExecuteCommandBuffer(buff);
	}

	/// <summary>
	/// Hands out the next material in the shared pool, creating one when every existing material is
	/// in use this pass.
	/// </summary>
	private Material TakeMat()
	{
		if (usedMatCount == mats.Count)
		{
			mats.Add(new Material(CarPaintShader)
			{
				name = "CarPaint.Item, idx: " + usedMatCount
			});
		}
		Material result = mats[usedMatCount];
		usedMatCount++;
		return result;
	}

	private void DrawIt(Item item, CommandBuffer buf, Camera cam, MeshLoadFromResources[] arr, Material carMat, Material mat)
	{
		buf.SetGlobalMatrix(id_matVP, cam.projectionMatrix * cam.worldToCameraMatrix);
		for (int i = 0; i < arr.Length; i++)
		{
			MeshLoadFromResources meshLoadFromResources = arr[i];
			MeshFilter component = meshLoadFromResources.GetComponent<MeshFilter>();
			// Skips meshes without a filter, inactive, parentless, or under a CarMeshDistance.
			if (!component || !meshLoadFromResources.gameObject.activeSelf || !meshLoadFromResources.transform.parent || meshLoadFromResources.transform.parent.GetComponent<CarMeshDistance>())
			{
				continue;
			}
			List<Material> tmp_matList = Nuligine.tmp_matList;
			meshLoadFromResources.GetComponent<MeshRenderer>().GetSharedMaterials(tmp_matList);
			for (int j = 0; j < tmp_matList.Count; j++)
			{
				// Only submeshes using the car body material are drawn, with the submesh index
				// matched to the material slot.
				if (!(tmp_matList[j] != carMat))
				{
					if (!isPringDebug)
					{
						isPringDebug = true;
					}
					buf.DrawMesh(component.sharedMesh, Matrix4x4.zero, mat, j);
				}
			}
			// The shared list is emptied so the next GetSharedMaterials call starts fresh.
			tmp_matList.Clear();
		}
	}

	public void RemoveAllItemsAndReset()
	{
		if (items.Count > 0)
		{
			items.Clear();
		}
		UnloadRt();
	}

	internal void UnloadRt()
	{
		if (textureRt)
		{
			freeTextures.Add(textureRt);
			textureRt = null;
			// Reapplies the car material after the texture is removed.
			car.carMaterial.Apply();
		}
	}

	private bool TryGetTextureRt()
	{
		if (textureRt)
		{
			return true;
		}
		if (nHelp.NotEmpty(freeTextures))
		{
			textureRt = nHelp.Last_NoAlloc(freeTextures);
			freeTextures.RemoveAt(freeTextures.Count - 1);
		}
		else
		{
			// Caps created textures at system memory in MB over 100, clamped to 10..40: 2048 MB
			// gives 20, 8000 MB gives 40, and under 1000 MB gives 10.
			int num = (int)Mathf.Clamp((float)Mathf.Max(1000, SystemInfo.systemMemorySize) / 100f, 10f, 40f);
			if (totalCreatedTextures >= num)
			{
				return false;
			}
			totalCreatedTextures++;
			// Tries RGB565, then ARGB4444, and uses ARGB32 when neither is supported.
			RenderTextureFormat renderTextureFormat = GetFormatIfSupports(RenderTextureFormat.RGB565, RenderTextureFormat.ARGB4444, RenderTextureFormat.ARGB32);
			textureRt = new RenderTexture(512, 512, 0, renderTextureFormat, RenderTextureReadWrite.sRGB);
			textureRt.name = "CarPaint, idx: " + totalCreatedTextures;
			Debug.Log("UpCarPaintTextures, freeCount: " + freeTextures.Count + " total: " + totalCreatedTextures);
		}
		if (textureRt)
		{
			car.carMaterial.Apply();
		}
		return textureRt;
	}

	private RenderTextureFormat GetFormatIfSupports(RenderTextureFormat a, RenderTextureFormat b, RenderTextureFormat c)
	{
		if (SystemInfo.SupportsRenderTextureFormat(a))
		{
			return a;
		}
		if (SystemInfo.SupportsRenderTextureFormat(b))
		{
			return b;
		}
		return c;
	}
}
