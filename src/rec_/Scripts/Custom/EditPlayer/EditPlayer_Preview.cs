/*
 * Renders a menu preview of a human character into this RawImage. When enabled, it spawns or
 * reactivates a "Male" character from ControlLinks.human, loads its saved skins, and aims a
 * detached camera at it that renders into a RenderTexture sized to this RectTransform. Each Update
 * steps the animator by hand while the game is paused, clears forces, keeps the character on the
 * MenuPodium, and renders again. The static me is set only while enabled, so CheckCanVisible can
 * hide the character while the car editor exists.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class EditPlayer_Preview : MonoBehaviour
{
    /// <summary>
    /// Set in OnEnable and cleared in OnDisable.
    /// </summary>
    static EditPlayer_Preview   me;
	public Camera               cam;
	public Vector3              cam_pos;
	public Vector3              cam_look_at;

	RenderTexture 			    rt;
	GameObject 				    curPlayerGO = null;
	Control					    control;
	internal PlayerControl	    player;
	/// <summary>
	/// nTime.Ms value from the previous Update, used to size the manual animator step.
	/// </summary>
	float					    timeWhenUpAnim;


	
	internal void UnloadGO()
	{
		if(curPlayerGO)
		{
			GameObject.Destroy(curPlayerGO);
		}
		curPlayerGO = null;
		control = null;
		player = null;
	}

	void Awake()
	{
		if (cam)
			cam.backgroundColor = new Color(0, 0, 0, 0);

        RawImage img = GetComponent<RawImage>();
		if(img)
			img.color = Color.white;
	}

    /// <summary>
    /// Runs once each time it is enabled: if the preview is inactive in the hierarchy, it reparents
    /// the camera under the preview, then disables itself.
    /// </summary>
    class AttachCamBack2Transform : MonoBehaviour
    {
        public Transform whereNeedToAttach;

        void Update()
        {
            if(!whereNeedToAttach.gameObject.activeInHierarchy)
            {
                transform.SetParent(whereNeedToAttach);
            }
            this.enabled = false;
        }
    }
	void Start ()
	{
        // Start repeats OnEnable. On this second run curPlayerGO already exists, so CreatePlayerGO
        // takes the reactivate path.
        OnEnable();
	}

    void OnEnable()
    {
		me = this;

        // With no human link table, no character is created and player stays null, so Update only
        // positions and renders the camera.
        if(!ControlLinks.human)
            return;

		CreatePlayerGO();
		SetupCamera();
	}

	void OnDisable()
	{
		me = null;
		if(curPlayerGO)
			curPlayerGO.SetActive(false);
		if(cam)
		{
			cam.GetComponent<AttachCamBack2Transform>().enabled = true;
		}
	}
	
	internal void UpPos()
	{

	}
	
	public static void CheckCanVisible()
	{
		if(!me)
			return;
        me.curPlayerGO.SetActive(!EditCar_UI.me);
	}
	
	internal void CreatePlayerGO()
	{
		// Reuse path: the existing character is reactivated and its meshes are reloaded instead of
		// spawning a new one.
		if(curPlayerGO)
		{
			curPlayerGO.SetActive(true);
			SetLayerRecursive(curPlayerGO.transform, 30);
			control.GetComponentInChildren<MeshesLoader>().LoadIt();
			return;
		}

        string nameMale = "Male";
		// LINQ First throws if no link is named "Male".
		ControlLinks.Link link = ControlLinks.human.links.First(l => l.name == nameMale);
		curPlayerGO = GameObject.Instantiate(link.file).gameObject;
		curPlayerGO.transform.ResetLocal();
		control = curPlayerGO.GetComponent<Control>();
		control.body.gameObject.SetActive(true);
		control.isUsedInMenu = true;

		MenuPodium pod = GetComponent<MenuPodium>();
		if (pod)
            control.transform.SetGlobalTr_PosRot(pod.pos_human);
		else
			control.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);

		control.GetComponentInChildren<MeshesLoader>(true).LoadIt();
		player = control as PlayerControl;
		// Starting the clock here keeps the first manual animator step small.
		timeWhenUpAnim = nTime.Ms;

		SetLayerRecursive(curPlayerGO.transform, 30);

        ProjectorCulling projectorScp = control.GetComponentInChildren<ProjectorCulling>();
        if (projectorScp) 
        {
            projectorScp.isUsedInMenu = true;
        }


		PlayerSaveLoad saveLoad = control.GetComponent<PlayerSaveLoad>();
		if(saveLoad)
		{
			saveLoad.Load(null, false);
		}

	}

	void SetupCamera()
	{
        if (!cam)
            return;

        RectTransform rectTr = GetComponent<RectTransform>();
        Vector2 rectSize = rectTr.sizeDelta;
        if (!rt)
        {
            Debug.Log("PlayerShop_render, rt size_y " + rectSize);
            // Created once, with the rect's sizeDelta in pixels and a 16-bit depth buffer. A later
            // change in rect size does not resize it.
            rt = new RenderTexture((int)rectSize.x, (int)rectSize.y, 16);
			cam.targetTexture = rt;
        }

		RawImage img = GetComponent<RawImage>();
        img.texture = rt;
        cam.aspect = rectSize.x / rectSize.y;
        cam.fieldOfView = 60.0f;
        cam.transform.position = cam_pos;
        cam.transform.LookAt(cam_look_at);
        cam.Render();

        // The camera is taken out of the UI hierarchy. The helper added below stays disabled until
        // OnDisable enables it to reattach the camera.
        cam.transform.SetParent(null);
		cam.name = "cam_PlayerShop_Render";

        AttachCamBack2Transform attachCamBack2Transform = cam.gameObject.GetOrAddComponent<AttachCamBack2Transform>();
        attachCamBack2Transform.whereNeedToAttach = transform;
        attachCamBack2Transform.enabled = false;
	}

	void Update()
	{						
		// Elapsed real milliseconds. For example, a previous stamp of 1000 and a current one of
		// 1016 give ms = 16, so the animator advances 0.016 s.
		float ms = nTime.Ms - timeWhenUpAnim;
		timeWhenUpAnim = nTime.Ms;
		
		if(player)
		{
            // When timeScale is effectively zero, the animator would not advance by itself, so it
            // is stepped by hand to keep the preview moving.
            if(Time.timeScale < Mathf.Epsilon && player.animator.gameObject.activeInHierarchy)
            {
                player.animator.Update(ms * 0.001f);
            }

			nHelp.ResetForces(player.body);

			player.CheckIdleTypeMaleOrFeMale(false);
            MenuPodium pod = GetComponent<MenuPodium>();
            if (pod)
            {
                // Raised by the foot size so the feet rest on the podium point rather than sinking
                // into it.
                player.SetPosAndRot(pod.pos_human.position + new Vector3(0, player.physics.cur_foots_size_y, 0), pod.pos_human.rotation);
            }

		}

        if (!cam)
            return;
        cam.transform.position = cam_pos;
        cam.transform.LookAt(cam_look_at);
		cam.Render();
	}


	static void SetLayerRecursive(Transform tr, int layer)
	{
	}


}
