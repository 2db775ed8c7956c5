/*
 * Builds, places and shows one car chosen by GUID from ControlLinks.car, for menu display, and can
 * render it through its own camera into this object's RawImage. CrateCarGO instantiates the car
 * for useCarGUID, or just re-enables it when one already exists, so callers run UnloadGO before
 * switching GUID. SaveCurCarIfOwn and LoadLastOwnCar store and restore the choice under the
 * "SelectCar_guid" PlayerPrefs key. UpPos sets the car on the podium or at pos_garage, offset by a
 * front-left wheel. When time scale is zero, Update steps the car's physics by hand, so it keeps
 * moving in a paused menu.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EditCar_Preview : MonoBehaviour
{
    internal static EditCar_Preview me;
    /// <summary>
    /// An empty value makes CrateCarGO fall back to the saved GUID.
    /// </summary>
    internal string useCarGUID;

    GameObject curCarGO;
    /// <summary>
    /// Taken from the podium's car mount in OnEnable, otherwise a -90 degree yaw.
    /// </summary>
    Quaternion baseRot = Quaternion.identity;

    Control fromFile;
    Control control;
    internal CarControl car;

    public Camera cam;
    public GameObject planeGO;
    RenderTexture rt;

    public Vector3 pos_garage;

    /// <summary>
    /// Clears control and car as well, so UpPos, Update and UpCarOwn do nothing until a new car is
    /// created.
    /// </summary>
    internal void UnloadGO()
    {
        if (curCarGO)
        {
            // Destroy is deferred to the end of the frame, so the object is deactivated first to
            // hide it at once.
            curCarGO.SetActive(false);
            Destroy(curCarGO);
        }

        curCarGO = null;
        control = null;
        car = null;
    }
    void Start()
    {
        // Awake has already run, so the planeGO copy exists when SetupCamera places it.
        OnEnable();
        CrateCarGO();
        SetupCamera();
    }
    void Awake()
    {
        if (planeGO)
        {
            // The field is replaced by a scene copy, which stays hidden until SetupCamera shows
            // it.
            planeGO = Instantiate(planeGO);
            planeGO.gameObject.SetActive(false);
        }

        if (cam)
            cam.backgroundColor = new Color(0, 0, 0, 0);

        RawImage image = GetComponent<RawImage>();
        if (image)
            image.color = new Color(0, 0, 0, 0);
    }


    public static void CheckCanVisible()
    {
        if (!me || !me.curCarGO)
            return;

        // The car is shown only while no EditPlayer_UI is active.
        bool needVisible = !EditPlayer_UI.me;
        if (needVisible == me.curCarGO.activeSelf)
            return;

        if (needVisible)
        {
            me.EnableCar();
        }
        else
        {
            me.curCarGO.SetActive(false);
        }
    }


    void Update()
    {
        if (car && car.paintItems.needDraw)
            car.paintItems.DrawAll();

        // With time frozen, the physics step is driven from Update so the car can still settle.
        if (car && Time.timeScale < Mathf.Epsilon)
            car.mFixedUpdate(false);
    }

    internal void UpCarOwn()
    {
        if (!car)
            return;

        car.inputOwner = CarSell.isBuyIt(car.name) ? InputControl.firstUser : null;
    }

    internal void CrateCarGO()
    {
        Debug.Log("Create car go");

        if (curCarGO)
        {
            EnableCar();
            return;
        }


        if (string.IsNullOrEmpty(useCarGUID))
            useCarGUID = GetLastOwnGUID();

        // No GUID was given and none is saved, so no car is created.
        if (useCarGUID == null)
            return;

        // First throws if no link has this GUID.
        ControlLinks.Link link = ControlLinks.car.links.First(l => l.GUID == useCarGUID);
        fromFile = link.file as Control;

        GameObject body = Instantiate(fromFile).gameObject;
        curCarGO = body;

        control = body.GetComponent<Control>();

        car = control as CarControl;
        car.isUsedInMenu = true;

        car.name = link.name;

        // Only an owned car gets the first user as its input owner.
        car.inputOwner = CarSell.isBuyIt(car.name) ? InputControl.firstUser : null;

        control.body.gameObject.SetActive(true);

        UpCarMat();
        UpPos();


        control.GetComponentInChildren<MeshesLoader>().LoadIt();

        ProjectorCulling proj = car.tr_view.GetComponentInChildren<ProjectorCulling>();
        if (proj)
            proj.isUsedInMenu = true;


        // With time scale at zero, one physics step is run and the view is snapped to the body, so
        // the car does not appear unsettled.
        if (Time.timeScale < Mathf.Epsilon)
        {
            car.mFixedUpdate(false);
            car.SetViewPosOnBody();
        }
    }

    internal string GetLastOwnGUID()
    {
        if (PlayerPrefs.HasKey("SelectCar_guid"))
            return PlayerPrefs.GetString("SelectCar_guid");

        return null;
    }

    internal void SaveCurCarIfOwn()
    {
        Debug.Log("SaveCurCarIfOwn GUID " + useCarGUID);

        string carName = ControlLinks.car.links.First(l => l.GUID == useCarGUID).name;
        if (CarSell.isBuyIt(carName))
        {
            Debug.Log("SaveCurCarIfOwn 2 carName " + carName);
            PlayerPrefs.SetString("SelectCar_guid", useCarGUID);
            PlayerPrefs.Save();
        }

        if (car)
            car.inputOwner = CarSell.isBuyIt(carName) ? InputControl.firstUser : null;
    }

    internal void LoadLastOwnCar()
    {
        // Same car as the saved one: it is only re-enabled, not rebuilt.
        if (useCarGUID == GetLastOwnGUID())
        {
            EnableCar();
            return;
        }

        UnloadGO();

        useCarGUID = GetLastOwnGUID();
        CrateCarGO();
    }

    void EnableCar()
    {
        if (!curCarGO)
            return;

        curCarGO.SetActive(true);
        // Reloads saved data and resets body forces whenever the car is shown again.
        curCarGO.GetComponent<CarSaveLoad>().Load(null);

        if (car)
            nHelp.ResetForces(car.body);
        UpPos();
        UpCarOwn();
    }

    public void LoadFirstCarIfCarNotExists()
    {
        if (string.IsNullOrEmpty(useCarGUID))
        {
            UnloadGO();
            // Falls back to the first link; this throws if ControlLinks.car has no links.
            useCarGUID = ControlLinks.car.links.First().GUID;
            CrateCarGO();
        }
    }

    void UpCarMat()
    {
        CarSaveLoad sl = car.GetComponent<CarSaveLoad>();
        if (sl)
            sl.Load(null);
    }

    internal void UpPos()
    {
        if (!car)
            return;

        Vector3 wheel_offset = GetWheelOffset(car);

        // The wheel offset, rotated by baseRot, is subtracted from pos_garage; for a wheel at
        // (0.8, 0.3, 1.4) the offset is (0.8, 0, 1.4).
        Vector3 car_par = pos_garage - baseRot * wheel_offset;
        // While the car menu is open and a podium exists, the podium position replaces this offset
        // position.
        if (EditCar_UI.me && MenuPodium.me)
            car_par = MenuPodium.me.transform.position;

        car_par.y += car.buttomY;

        control.SetPosAndRot(car_par, baseRot);
    }

    Vector3 GetWheelOffset(CarControl carControl)
    {
        if (!carControl)
            return Vector3.zero;

        for (int i = 0; i < carControl.wheels.Length; i++)
        {
            CarWheel wheel = carControl.wheels[i];
            // Uses the first wheel that is left and not back; if there is none, the offset is
            // zero.
            if (wheel.ph_wheel.IsLeft && !wheel.ph_wheel.IsBack)
            {
                Vector3 pos = wheel.ph_wheel.create_pos;
                pos.y = 0;
                return pos;
            }
        }

        return Vector3.zero;
    }

    void OnEnable()
    {
        me = this;
        Physics.autoSyncTransforms = true;
        SettingsShadow.UpDist();

        MenuPodium menuPodium = GetComponent<MenuPodium>();
        if (menuPodium)
        {
            pos_garage = menuPodium.pos_car.position;
            baseRot = menuPodium.pos_car.rotation;
        }
        else
        {
            InputControl first = InputControl.GetFirstUser();
            // Places the car 100 units above the first user's body, or 100 above the origin if
            // there is no user.
            pos_garage = first ? first.current.body_pos + new Vector3(0, 100, 0) : new Vector3(0, 100, 0);
            baseRot = Quaternion.Euler(0, -90, 0);
        }

        EnableCar();
        nTime.UpTimeScale();

        UpCarOwn();
    }

    void OnDisable()
    {
        me = null;
        Physics.autoSyncTransforms = false;
        SettingsShadow.UpDist();
        nTime.UpTimeScale();

        if (curCarGO)
            curCarGO.SetActive(false);

        if (cam)
            cam.GetComponent<AttachCamBack2Transform>().enabled = true;
    }

    void SetupCamera()
    {
        if (planeGO)
        {
            planeGO.transform.SetParent(null);
            nHelp.ResetLocal(planeGO.transform);
            planeGO.transform.position = pos_garage;
            planeGO.SetActive(true);
        }

        if (!cam)
            return;

        RectTransform rect = GetComponent<RectTransform>();
        Vector2 sizeDelta = rect.sizeDelta;

        if (!rt)
        {
            Debug.Log("PlayerShop_render, rt size_y " + sizeDelta);
            // Created once, at the RectTransform's size in whole pixels with a 16-bit depth
            // buffer; the camera then renders into it instead of to the screen.
            rt = new RenderTexture((int)sizeDelta.x, (int)sizeDelta.y, 16);
            cam.targetTexture = rt;
        }

        GetComponent<RawImage>().texture = rt;
        cam.aspect = sizeDelta.x / sizeDelta.y;
        cam.fieldOfView = 60;
        cam.Render();

        // Detached so it can render while unparented; AttachCamBack2Transform later brings it
        // back.
        cam.transform.SetParent(null);
        cam.name = "cam_PlayerShop_Render";

        AttachCamBack2Transform att = nHelp.GetOrAddComponent<AttachCamBack2Transform>(cam.gameObject);
        att.whereNeedToAttach = transform;
        att.planeGO = planeGO.transform;
        att.enabled = false;
    }


    class AttachCamBack2Transform : MonoBehaviour
    {
        public Transform whereNeedToAttach;
        public Transform planeGO;

        void Update()
        {
            // The camera and plane are parented back only when the target is inactive; either way
            // the helper disables itself after one frame.
            if (!whereNeedToAttach.gameObject.activeInHierarchy)
            {
                transform.SetParent(whereNeedToAttach);
                planeGO.SetParent(whereNeedToAttach);
                planeGO.gameObject.SetActive(false);
            }

            this.enabled = false;
        }
    }
}
