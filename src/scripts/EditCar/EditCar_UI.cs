/*
 * Lets the player step through a filtered list of car links, shows the chosen car in an
 * EditCar_Preview, and offers edit and buy controls for it. Awake finds the preview, either among
 * the children or on MenuPodium.me, and builds the list. MoveNext runs on the A/D or arrow keys,
 * NetPlayer or PrevPlayer; it wraps around the list, swaps the preview's car and saves the choice.
 * UpNikName then refreshes the title, the shop item, the edit button and the camera target.
 * OnDisable puts the last owned car back into the preview, and an instantiated garage copy blocks
 * further stepping.
 */
using System.Collections.Generic;
using UnityEngine;

public class EditCar_UI : MenuSetTopGroup
{
    /// <summary>
    /// Set in OnEnable and cleared in OnDisable, so it is non-null only while this menu is enabled;
    /// EditCar_Preview.UpPos reads it to choose podium placement.
    /// </summary>
    internal static EditCar_UI me;

    EditCar_Preview previw;

    public CarGarageUI garateUI;
    public CarGarageUI createdGarageUI;
    public MenuButton butPrev;
    public MenuButton butNext;

    public GameObject buyBut;
    public GameObject editBug;
    public CarShop_Item shopItem;
    public MenuCircleCount menuCircle;
    /// <summary>
    /// Recomputed by UpNikName from ownership and the "can_edit_not_own_cars" remote setting; it
    /// drives the disabled state of the edit button.
    /// </summary>
    bool canEditCar = false;

    public GameObject bottomPanel;

    /// <summary>
    /// Exists only while EnableViewInfo has toggled it on; Update keeps its car in step with the
    /// preview.
    /// </summary>
    CarMeshDistancesInfo viewInfo;

    void Awake()
    {
        previw = GetComponentInChildren<EditCar_Preview>(true);
        // With no preview among the children, the podium's preview is used, and the camera target
        // and car position are refreshed right away.
        if (!previw && MenuPodium.me)
        {
            previw = MenuPodium.me.GetComponent<EditCar_Preview>();
            UpCamRot();
            if (previw)
                previw.UpPos();
        }

        UpListShowCars();
    }

    internal override bool IsIgnoreBackAndShowReturn2Game()
    {
        Debug.Log("MenuEsc.me.IgnoreBackButton " + MenuEsc.me.IgnoreBackButton);
        return MenuEsc.me.IgnoreBackButton;
    }

    /// <summary>
    /// The cars this menu steps through, in ControlLinks.car order; indices here match the dots of
    /// menuCircle.
    /// </summary>
    List<ControlLinks.Link> links = new List<ControlLinks.Link>();

    void UpListShowCars()
    {
        links.Clear();

        foreach (ControlLinks.Link link in ControlLinks.car.links)
        {
            CarControl carControl = link.file as CarControl;
            // A car is listed unless its view hides it from the menu; a hidden car is still listed
            // if CarSell.isBuyIt is true for it or when running in the editor.
            if (!carControl.view.notShowInCarMenu || CarSell.isBuyIt(link.name) || Application.isEditor)
                links.Add(link);
        }

        GetComponentInChildren<MenuCircleCount>().SetCount(links.Count);
    }

    void UpCamRot()
    {
        if (!MenuPodium.me)
            return;

        Menu_RotCamUI rotUI = GetComponentInChildren<Menu_RotCamUI>();
        if (rotUI)
        {
            EditCar_Preview prev = MenuPodium.me.GetComponent<EditCar_Preview>();
            if (!prev.car)
                return;

            Rigidbody body = prev.car.body;
            rotUI.target_pos = body.position;
            // The orbit target keeps the car body's x and z but takes the podium's height.
            rotUI.target_pos.y = MenuPodium.me.transform.position.y;
            rotUI.body_aabb = Cam.getAABBFromCar(body);
        }
    }

    void Start()
    {
        shopItem.SetCar(previw.car);
        UpNikName();
    }

    public void NetPlayer()
    {
        MoveNext(true);
    }

    void OnEnable()
    {
        me = this;
        base.OnEnable();
        UpVisibleButtonsUI();

        if (previw)
        {
            previw.LoadFirstCarIfCarNotExists();
            previw.UpPos();
            UpCamRot();
        }

        EditPlayer_Preview.CheckCanVisible();
        MenuPodium.CheckCanVisible();

        Funnels.SetTuningNowIn(Funnels.Steps.st2_enter_CarsMenu);
    }

    void OnDisable()
    {
        me = null;
        if (previw)
        {
            previw.LoadLastOwnCar();
            previw.UpPos();
        }

        EditPlayer_Preview.CheckCanVisible();
        MenuPodium.CheckCanVisible();
    }

    void Update()
    {
        if (viewInfo)
            viewInfo.car = previw.car;

        // While a scene garage car is set, StartEdit is called and keyboard stepping is skipped
        // for that frame.
        if (MenuEsc.editCarInSceneGarage)
        {
            StartEdit();
            return;
        }

        if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow))
            MoveNext(true);

        if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow))
            MoveNext(false);
    }

    public void PrevPlayer()
    {
        MoveNext(false);
    }

    public void StartEdit()
    {
        // The template is hidden and a copy is made; while createdGarageUI is non-null, MoveNext
        // returns without doing anything.
        garateUI.gameObject.SetActive(false);

        createdGarageUI = Instantiate(garateUI);
        createdGarageUI.car = MenuEsc.editCarInSceneGarage ? MenuEsc.editCarInSceneGarage : previw.car;

        createdGarageUI.gameObject.SetActive(true);
    }

    internal override void ChangeNowActive(bool setNowActive, bool isBackPressed)
    {
        base.ChangeNowActive(setNowActive, isBackPressed);
        UpVisibleButtonsUI();
    }

    internal void UpVisibleButtonsUI()
    {
        bool act = menuNowActive;
        bottomPanel.gameObject.SetActive(act);

        editBug.GetComponent<MenuButton>().nowButtonDissabe = !canEditCar;

        butPrev.gameObject.SetActive(act);
        butNext.gameObject.SetActive(act);
        menuCircle.gameObject.SetActive(act);

        UpNikName();
    }

    void MoveNext(bool moveNext)
    {
        if (createdGarageUI)
            return;

        string curGUID = previw.useCarGUID;
        // Stays -1 when the current GUID is not listed, so a forward step lands on index 0 and a
        // backward step wraps to the last entry.
        int enumIndex = -1;

        for (int i = 0; i < links.Count; i++)
        {
            if (links[i].GUID == curGUID)
            {
                enumIndex = i;
                break;
            }
        }


        // At most links.Count steps; for example, with 4 links and the current car at index 3, a
        // forward step gives 4, which wraps to 0. If the list is empty, or its only entry is the
        // current car, curGUID stays unchanged.
        for (int safeI = links.Count; safeI > 0; safeI--)
        {
            enumIndex += moveNext ? 1 : -1;

            if (enumIndex >= links.Count)
                enumIndex = 0;
            else if (enumIndex < 0)
                enumIndex = links.Count - 1;

            if (isValid(links[enumIndex], curGUID))
            {
                curGUID = links[enumIndex].GUID;
                break;
            }
        }

        // The old car object is destroyed first, because CrateCarGO only re-enables an existing
        // object instead of building the new GUID.
        previw.UnloadGO();
        previw.useCarGUID = curGUID;

        previw.CrateCarGO();
        // Saves the choice only when the car is owned, and updates its input owner either way.
        previw.SaveCurCarIfOwn();

        UpNikName();
    }

    bool isValid(ControlLinks.Link link, string curGUID)
    {
        if (curGUID == link.GUID)
            return false;

        return true;
    }

    void UpNikName()
    {
        top_panel.UpCurGroupTxt();

        if (previw.car)
        {
            shopItem.SetCar(previw.car);
            canEditCar = CarSell.isBuyIt(previw.car.name);

            // This remote flag turns editing on even for cars that are not owned.
            if (RemoteSettings.GetBool("can_edit_not_own_cars", false))
                canEditCar = true;

            editBug.GetComponent<MenuButton>().nowButtonDissabe = !canEditCar;
        }

        UpCamRot();
    }

    internal override string GetText()
    {
        string txt = null;

        // Highlights the dot whose list index matches the preview's GUID; with no match, the
        // selection is left as it was.
        for (int i = 0; i < links.Count; i++)
        {
            if (links[i].GUID == previw.useCarGUID)
                menuCircle.SetSelect(i);
        }

        ControlLinks.Link carLink = ControlLinks.car.FindByGUID(previw.useCarGUID);
        txt = LocalizationManager.me.KeyToString(set_text);

        if (carLink != null)
        {
            CarControl carControl = carLink.file as CarControl;
            // Uses the view's display name when it has one, otherwise the object name; either one
            // goes through localization.
            string name = string.IsNullOrEmpty(carControl.view.name) ? carControl.name : carControl.view.name;
            txt = txt + ": " + LocalizationManager.me.KeyToString(name);
        }

        return txt;
    }

    /// <summary>
    /// Toggles the component: a second call destroys it and clears the field.
    /// </summary>
    public void EnableViewInfo()
    {
        if (viewInfo)
        {
            Destroy(viewInfo);
            viewInfo = null;
            return;
        }

        viewInfo = gameObject.AddComponent<CarMeshDistancesInfo>();
        viewInfo.car = previw.car;
    }
}
