/*
 * Builds and streams character and vehicle meshes. SkinnedMeshData creates one bone-driven
 * MeshRenderer from stored bone names and bind poses, and InitLodGroup places one or two such
 * renderers in a LODGroup. MeshesLoader loads a shared resource file once the object is enabled on
 * a playing client. It then hands that file to its MeshLoadFromResources children one per
 * InitOneChild call, and signals the Control when all of them are done. Disabling reverses this:
 * the file is released and the meshes of the children initialized so far are cleared. LinksToGUID
 * holds GUID-to-asset links and uploads the meshes of ground shadow casters at startup.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SkinnedMeshData
{
	public Material[] mats;
	public string[] bonesNames;
	public Matrix4x4[] bindPoses;
	public string rootBoneName;
	public Bounds localBounds;
	public string resourceName;

	internal void Init(PlayerSkins.Group setGroup, GameObject go)
	{
	}

	internal Renderer CreateMeshRenderer(PlayerControl player, Transform setParent, int LodIdx,
		ref Anim2Shader animMr1, PlayerSaveLoad.CurSkin curSkin)
	{
		if(string.IsNullOrEmpty(resourceName))
			return null;

		// Bones are resolved by name on the player; a name the player lacks leaves a null entry in
		// the array.
		Transform[] skinnedBones = new Transform[bonesNames.Length];
		for(int b = 0; b < skinnedBones.Length; b++)
		{
			skinnedBones[b] = BoneByName(player, bonesNames[b]);
		}

		GameObject go = new GameObject(System.IO.Path.GetFileName(resourceName));
		// The object stays inactive while components are added and wired, and is activated only at
		// the end.
		go.SetActive(false);
		go.transform.SetParent(setParent);
		nHelp.ResetLocal(go.transform);

		int q = 0;
		Renderer mr = null;
		if(q == 0)
		{
			go.AddComponent<MeshFilter>();
			// Instances started with the server command-line string get no mesh-loading component,
			// so they never fetch mesh data.
			if(!NetManagerTools.isCommandLineArgHaveServerStr())
			{
				var meshFromRes = go.AddComponent<LoadMeshFromResource>();
				meshFromRes.loadMeshName = resourceName;
				meshFromRes.loadingComplete = curSkin;
			}

			var mr1 = go.AddComponent<MeshRenderer>();
			mr = mr1;
			// Only LOD 0 writes per-object motion vectors; lower LODs use camera motion only.
			mr1.motionVectorGenerationMode = LodIdx == 0 ? MotionVectorGenerationMode.Object : MotionVectorGenerationMode.Camera;
			mr1.sharedMaterials = mats;
			mr1.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			var anim_ = go.AddComponent<Anim2Shader>();
			anim_.meshRender = mr1;
			anim_.control = player;
			anim_.bindPoses = bindPoses;
			anim_.Init(this, skinnedBones);
			animMr1 = anim_;
		}
		go.SetActive(true);
		return mr;
	}

	internal static LODGroup InitLodGroup(Renderer mr1, Renderer mr2, PlayerSkin.Type curType)
	{
		if(!mr1)
			return null;

		// Screen-height thresholds by type. With a second renderer, LOD 0 switches at 0.25 for
		// Body and 0.2 otherwise, and LOD 1 switches at sizeNoMesh: 0.02 Body, 0.05 TShort/Pants,
		// 0.03 Hat, 0.04 others. With no second renderer, the single LOD uses sizeNoMesh.
		bool isBySize = curType == PlayerSkin.Type.TShort || curType == PlayerSkin.Type.Pants;
		float sizeMesh = 0.2f;
		if(curType == PlayerSkin.Type.Body)
			sizeMesh = 0.25f;
		float sizeNoMesh = curType == PlayerSkin.Type.Body ? 0.02f : isBySize ? 0.05f : 0.04f;
		if(curType == PlayerSkin.Type.Hat)
			sizeNoMesh = 0.03f;

		LODGroup uploadFrom = mr1.gameObject.AddComponent<LODGroup>();
		var lods = new LOD[mr2 ? 2 : 1];
		lods[0].renderers = new Renderer[] { mr1 };
		lods[0].screenRelativeTransitionHeight = mr2 ? sizeMesh : sizeNoMesh;
		if(mr2)
		{
			lods[1].renderers = new Renderer[] { mr2 };
			lods[1].screenRelativeTransitionHeight = sizeNoMesh;
		}
		uploadFrom.SetLODs(lods);
		uploadFrom.RecalculateBounds();
		return uploadFrom;
	}

	private Transform BoneByName(PlayerControl p0, string skinRootBoneName)
	{
		Transform trans;
		p0.bonesByName.TryGetValue(skinRootBoneName, out trans);
		return trans;
	}

	internal void RestoreBones()
	{
	}
}

[ExecuteInEditMode]
public class MeshesLoader : MonoBehaviour
{
	public string res_name;
	public float lodSize;
	public Vector3 lodCenter;

	internal LOD[] lods;
	internal MeshLoadFromResources[] childs;
	private bool wasLoaded;
	public Control control;
	private LinkResourceFile link_file;
	private int inited_child_count;
	private bool isHuman;

	private string useDir
	{
		get
		{
			if(!control)
			{
				Control carControl = hGameObject.GetComponentInParentDisableToo<Control>(this);
				Debug.LogError("Control is null, MeshesLoader. Name: " + name + " carName: " + (carControl ? carControl.name : "null"), gameObject);
			}
			// Picks the resource folder: "Cars/" when the control converts to a car, "Characters/"
			// otherwise.
			return control.ToCar() ? "Cars/" : "Characters/";
		}
	}

	private string useResName
	{
		get
		{
			return useDir + res_name;
		}
	}

	private void Awake()
	{
		isHuman = control is PlayerControl;
	}

	private void OnDisable()
	{
		if(Application.isPlaying)
		{
			// Only undoes a load started by LoadIt; unloadTotal false keeps the children's
			// materials assigned.
			if(wasLoaded)
			{
				bool unloadTotal = false;
				wasLoaded = false;
				link_file = null;
				Initializer.me.Remove(this);
				LinkResourceFile.Unload(useResName);
				// Only the children already initialized hold meshes, so only they are cleared.
				for(int idx = 0; idx < inited_child_count; idx++)
				{
					var tmp = childs[idx];
					if(tmp)
						tmp.Unload(unloadTotal);
				}
				inited_child_count = 0;
			}
		}
	}

	internal void LoadIt()
	{
		// Runs at most once per enable, only in play mode and never on the server.
		if(wasLoaded || !Application.isPlaying || NetManager.isServer)
			return;
		wasLoaded = true;

		if(childs == null)
			childs = GetComponentsInChildren<MeshLoadFromResources>(true);

		for(int childIdx = 0; childIdx < childs.Length; childIdx++)
		{
			// Children need the back-reference for the shared LOD array and LOD settings used in
			// Loaded.
			childs[childIdx].meshesLoader = this;
		}
		LinkResourceFile.LoadFile(useResName, delegate (LinkResourceFile file)
		{
			link_file = file;
			// Registration with Initializer happens only after the file is available, so link_file
			// is set before any child is given it.
			Initializer.me.Add(this);
		});
	}

	internal void InitOneChild()
	{
		if(inited_child_count < childs.Length)
		{
			var child = childs[inited_child_count];
			inited_child_count++;

			if(child)
				child.Loaded(link_file);
		}

		// Once the count reaches the number of children, the control is told that all meshes are
		// in place.
		if(isAllInited())
		{
			control.EventAllMeshesLoaded();
		}
	}

	internal bool isAllInited()
	{
		return childs != null && inited_child_count == childs.Length;
	}
}

[ExecuteInEditMode]
public class MeshLoadFromResources : MonoBehaviour
{
	public string mesh_guid;
	public string mesh_name;
	public string[] mats_guids;
	public bool activateWhenLoaded = true;
	public int lodRendererIdx;
	public LODGroup lg;
	public int useLod = -1;
	internal MeshesLoader meshesLoader;

	Transform rootBone;
	Transform[] bones;
	bool isInited;
	bool isLoaded;
	Anim2Shader anim2Shader;
	bool isMatInited;
	internal LinkResource linkResource;

	private void Init()
	{
		// Captures the bone setup of an existing SkinnedMeshRenderer once, so it can be recreated
		// after Unload destroys it.
		if(isInited)return;
		isInited = true;

		var skinnedMeshRendererTmp1 = GetComponent<SkinnedMeshRenderer>();
		if(skinnedMeshRendererTmp1)
		{
			rootBone = skinnedMeshRendererTmp1.rootBone;
			bones = skinnedMeshRendererTmp1.bones;
		}
		anim2Shader = GetComponent<Anim2Shader>();
	}

	bool wasLoaded;

	internal void Unload(bool unloadTotal)
	{
		Init();

		wasLoaded = false;
		// A skinned renderer is destroyed in play mode, which also drops its materials, so they
		// must be resolved again.
		if(rootBone && Application.isPlaying)
		{
			isMatInited = false;
			Destroy(GetComponent<SkinnedMeshRenderer>());
		}
		else
		{
			Renderer renderer = GetComponent<Renderer>();
			if(unloadTotal)
			{
				isMatInited = false;
				// A total unload replaces the materials with an array of nulls of the same length.
				renderer.sharedMaterials = new Material[mats_guids.Length];
			}

			var skin = renderer as SkinnedMeshRenderer;
			if(skin)
			{
				skin.sharedMesh = null;
			}
			else
			{
				var MeshFilter = GetComponent<MeshFilter>();
				if(MeshFilter)
					MeshFilter.sharedMesh = null;
			}
		}
	}

	internal bool getIsLoaded
	{
		get
		{
			return isLoaded;
		}
	}

	public void Loaded(LinkResourceFile file)
	{
		// Re-enabling an active object that still holds its mesh only marks it loaded again.
		if(gameObject.activeSelf && Application.isPlaying && wasLoaded)
		{
			isLoaded = true;
			return;
		}
		wasLoaded = true;
		Init();
		linkResource = file.GetMesh(mesh_guid, mesh_name);

		var loadedMesh = linkResource ? linkResource.mf.sharedMesh : null;
		Material[] mats = null;
		// Materials are looked up only on the first load, or after an unload reset isMatInited.
		var isMatInitedTmp = !isMatInited;
		isMatInited = true;
		if(isMatInitedTmp)
		{
			mats = new Material[mats_guids.Length];
			for(int i = 0; i < mats.Length; i++)
			{
				mats[i] = file.GetResource<Material>(mats_guids[i]);
			}
		}

		if(rootBone)
		{
			var smr = GetComponent<SkinnedMeshRenderer>();
			if(!smr)
			{
				smr = gameObject.AddComponent<SkinnedMeshRenderer>();
				smr.rootBone = rootBone;
				smr.bones = bones;
				if(useLod != -1 && lodRendererIdx != -1)
				{
					if(lg)
					{
						// All children share one copy of the LOD array on their MeshesLoader, so
						// each new renderer is written into the same array before it is applied.
						if(meshesLoader.lods == null)
						{
							meshesLoader.lods = lg.GetLODs();
						}
						meshesLoader.lods[useLod].renderers[lodRendererIdx] = smr;
						lg.SetLODs(meshesLoader.lods);
						lg.size = meshesLoader.lodSize;
						lg.localReferencePoint = meshesLoader.lodCenter;
					}
					else
					{
						Debug.LogError("LODGroup == null, but useLod: " + useLod + " lodRendererIdx: " + lodRendererIdx + " name: " + name, gameObject);
					}
				}
			}
			smr.skinnedMotionVectors = false;

			smr.sortingOrder = 10000;
			if(isMatInitedTmp)
			{
				smr.sharedMaterials = mats;
			}
			smr.sharedMesh = loadedMesh;
		}
		else
		{
			var mr = GetComponent<Renderer>();
			if(isMatInitedTmp)
			{
				mr.sharedMaterials = mats;
			}
			mr.sortingOrder = 10000;
			GetComponent<MeshFilter>().sharedMesh = loadedMesh;
		}
		isLoaded = true;
	}
}

public class LinksToGUID : MonoBehaviour
{
	public static LinksToGUID me;

	[System.Serializable]
	public class Link
	{
		public string GUID;
		public Object file;
	}

	public Link[] links = new Link[0];

	void Awake()
	{
		// Sets the static instance before asking an existing DownloadAssetBundle to set up its
		// links.
		me = this;
		if(DownloadAssetBundle.me)
		{
			DownloadAssetBundle.me.initLinks();
		}
		UnloadAllMeshes();
	}

	void UnloadAllMeshes()
	{
		foreach(var link in links)
		{
			var go = link.file as GameObject;
			if(go && go.GetComponent<ShadowCasterForGround>())
			{
				Debug.Log("updload mesh for " + go.name, go);
				// Passing false uploads the mesh to the GPU and keeps its CPU-side data readable.
				go.GetComponent<MeshFilter>().sharedMesh.UploadMeshData(false);
			}
		}
	}
}
