/*
 * Drives map loading both in edit mode and at runtime. Each Update first waits on
 * DistanceManager's second thread and may skip frames while the skip counter runs down. It loads
 * the binary map once after each wasLoaded reset, then passes the first camera's XZ position to
 * MapPro and advances its loading when GetCanLoad allows. Unload clears the MapPro and destroys
 * every child, which holds the instance groups outside the real game. In edit mode, the me
 * accessor finds the scene instance, while Awake, OnEnable and Unload reassign it directly.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MapProLoader : MonoBehaviour
{
	public static MapProLoader _me;

	public static bool wasLoaded;

	public bool isDrawDebug;

	public bool editMode;

	[Header("Инфа")]
	public int Instance_Count;

	public int Used_Count;

	public float time_up;

	public MapPro mapPro = new MapPro();

	internal static int skipUpdatesAfterCamMove_InstanciateBug = -1;

	private float lastTimePrint;

	public static MapProLoader me
	{
		get
		{
			if (!_me && !Application.isPlaying)
			{
				_me = Object.FindObjectOfType<MapProLoader>();
			}
			return _me;
		}
	}

	public static string pathToMap
	{
		get
		{
			return Application.streamingAssetsPath + "/Map.bytes";
		}
	}

	private void Awake()
	{
		_me = this;
		Used_Count = (Instance_Count = 0);
	}

	private void OnEnable()
	{
		_me = this;
		// A threshold of 99 keeps canControlsLoad false while a loader exists, because that check
		// needs the threshold to be below 1.
		MapPro.loadIfOverPercent = 99f;
		if (!Application.isPlaying)
		{
			// Outside play mode, re-enabling makes the next Update reload the binary map.
			wasLoaded = false;
		}
	}

	private void OnDestroy()
	{
		Unload();
	}

	private void OnDisable()
	{
		// Unloads only when this GameObject's own active flag is off; disabling just the component
		// or a parent keeps the loaded map.
		if (!base.gameObject.activeSelf)
		{
			Unload();
		}
	}

	public static bool canControlsLoad()
	{
		if (!me)
		{
			return GroundLoader.isAllLoaded;
		}
		return MapPro.loadIfOverPercent < 1f && MapPro.allLoadedByPercent;
	}

	internal void Update()
	{
		UpdateLoading();
	}

	private void UpdateLoading()
	{
		DistanceManager.WaitSecondThreadIfNeed();
		// The counter drops once per frame, and updating resumes on the frame it reaches -1. For
		// example, a value of 2 skips two frames and proceeds on the third.
		if (skipUpdatesAfterCamMove_InstanciateBug > -1)
		{
			skipUpdatesAfterCamMove_InstanciateBug--;
			if (skipUpdatesAfterCamMove_InstanciateBug > -1)
			{
				return;
			}
		}
		nTime.Watch cur = nTime.Cur;
		if (!wasLoaded)
		{
			wasLoaded = true;
			LoadBinary();
		}
		MapPro.curCamPos = hCamera.firstCamGlobalPos.xz();
		if (GetCanLoad())
		{
			mapPro.UpdateLoading();
		}
		time_up = cur.Ms;
	}

	private void Print(string txt)
	{
		// Prints at most one message per 5000 ms of nTime.
		if (nTime.Ms - lastTimePrint < 5000f)
		{
			return;
		}
		lastTimePrint = nTime.Ms;
		Debug.Log(txt);
	}

	private bool GetCanLoad()
	{
		// Both waits apply only at Top logger level or above; at lower levels loading proceeds
		// without them.
		if (MapPro.loggerLevel >= mLogger.Level.Top && !GroundLoader.isAllLoaded)
		{
			Print("MapProLoader.wait GroundLoading");
			return false;
		}
		if (MapPro.loggerLevel >= mLogger.Level.Top && Nuligine.RealGame && !MapProLinks.me)
		{
			Print("MapProLoader.wait links");
			return false;
		}
		return true;
	}

	private void LoadBinary()
	{
		Unload();
		mapPro.LoadBinary3();
	}

	internal void Unload()
	{
		_me = this;
		mapPro.Unload();
		// Iterates backward because DestroyImmediate removes each child from the transform at
		// once.
		for (int num = base.transform.childCount - 1; num >= 0; num--)
		{
			Object.DestroyImmediate(base.transform.GetChild(num).gameObject);
		}
		Instance_Count = (Used_Count = 0);
	}

	public int nextID()
	{
		MapPro obj = mapPro;
		// Pre-increments the counter, so with IDs at 0 the first returned ID is 1.
		int num = obj.IDs + 1;
		obj.IDs = num;
		return num;
	}

	public void Remove()
	{
		mapPro.Remove();
		wasLoaded = false;
		base.gameObject.SetActive(false);
		_me = null;
		OnGuiGlobal.CheckMapAndTraficEnabled();
	}
}
