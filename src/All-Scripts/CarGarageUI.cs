/*
 * Runs the garage menu for one car. Init copies the car's material colours into the colour
 * pickers. After that, each Update writes the picker values back to the material, damps the car's
 * horizontal motion, eases the camera to a set angle around the car and refreshes the selected
 * paint decal. Decals live in the car's CarPaintItems list, and editItem is the selected one.
 * SetEditItem writes the control values into the old selection before it loads the new one. After
 * StartPaintAlign, a press raycasts onto the car body to place and orient the decal. Disabling the
 * component destroys the whole object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Networking;

public class CarGarageUI : MenuSetTopGroup
{
    /// <summary>
    /// Set in OnEnable and cleared in OnDisable only if it still points here; isNowAlignVinil reads
    /// it from static code.
    /// </summary>
    internal static CarGarageUI me;
    public CarControl car;
    public Vector3 camOffset;
    public RectTransform root;

    [Header("Body")]
    public MenuColor bodyColor;

    [Header("Wheel")]
    public MenuColor wheelColor;
    public MenuSettingText wheelType;

    [Header("CarPaint")]
    public MenuColor paintColor;
    public MenuSliderOver paintRotate;
    public MenuSliderOver paintSize;
    public MenuSliderOver paintAcpect;
    public MenuSliderOver paintDepth;
    public MenuSettingBool paintSymetry;
    public MenuSettingBool paintFlipX;
    public MenuSettingBool paintFlipY;
    public MenuButtonGroup paintFinish;
    public Text paintLayerText;
    /// <summary>
    /// Game time when an item was last selected; UpPaint flashes the item's colour while this is
    /// above zero and sets it back to 0 when the flash ends.
    /// </summary>
    float paintTimeChange;

    CarMaterial carMat;
    public CarPaintSprite paintSpriteSrc;
    public RectTransform paintSprites;
    public int countSpritePerLine;
    public MenuCircleCount circleCount;

    internal CarPaintItems carPaint;
    internal bool paintShowAsAdd;
    /// <summary>
    /// Recorded on each left mouse press: whether the press landed on the panel root, the slider
    /// panel or the colour picker.
    /// </summary>
    bool isMousePressOnUI;

    Quaternion wasCamRot;
    /// <summary>
    /// Game time the intro camera turn began; Update sets it to -1 when the turn ends, and any
    /// negative value skips the turn.
    /// </summary>
    float startCamRotate;

    internal override bool backPressed()
    {
        // An active back sub-menu takes the press and returns false, so the garage stays open;
        // otherwise the garage may close when no buy state exists or its ShowBuy returns true.
        if (menuBack && menuBack.activateWhenBack)
        {
            menuBack.pressCallBack();
            return false;
        }
        else
            return wasState == null || wasState.ShowBuy(); //no car was given: nothing to buy
    }
    internal override string GetText()
    {
        if (menuBack != null)
            return LocalizationManager.me.KeyToString(menuBack.top_txt);
        return "CarGarageUI.menuBack == null";
    }
    internal override void ChangeNowActive(bool setNowActive, bool isBackPressed)
    {
        base.ChangeNowActive(setNowActive, isBackPressed);
        root.gameObject.SetActive(setNowActive);
    }
    internal override bool isNeedReplaceCurMenu(MenuSetTopGroup menu)
    {
        return false;
    }

    bool wasInit;

    #region Paint
    public void StartPaintAlign()
    {
        // This only arms alignment; CheckStartAlign, called from UpPaint, picks up the press that
        // actually starts the drag.
        isCanStartAlign = true;
    }
    internal static bool isNowAlignVinil()
    {
        // False when no garage instance is enabled.
        return me && (me.isCanStartAlign || me.isStartAlignMouse0 || me.isStartAlign_FingerID != -1);
    }
    #endregion

    internal CarPaintItems.Item editItem;
    internal CarGarageUI_Back menuBack;
    internal static int createdCount;

    bool isCanStartAlign;
    bool isStartAlignMouse0;
    /// <summary>
    /// -1 means no finger is tracked; otherwise it is the fingerId of the touch that started the
    /// drag.
    /// </summary>
    int isStartAlign_FingerID = -1;

    void Awake()
    {
        paint2texture = GetComponentInChildren<Paint2Texture>(true);
        Funnels.SetTuningNowIn(Funnels.Steps.st4_enter_Tuning);
    }
    void Start()
    {
        var inp = InputControl.GetFirstUser();
        if (inp)
        {
            // A car set earlier is kept; otherwise the first user's current controllable is used
            // only if it is a CarControl.
            car = car ?? inp.current as CarControl;
            transform.SetParent(GameUI.me.rectUI);
        }
        // Paired with the decrement in OnDestroy.
        createdCount++;
        MenuGroup mg = GetComponentInChildren<MenuGroup>();

        if (mg != null && mg.buttons.Count > 0)
        {
            mg.buttons[0].MakeActive(false);
        }
        if (car)
            Init(car);

        startCamRotate = nTime.Game;

        hCursor.CheckState();

        var camControl = GetComponentInChildren<Menu_RotCamUI>();
        if (car && camControl)
        {
            var body = car.body;
            camControl.target_pos = body.position;
            // With a podium present, the camera aims at podium height rather than the body's
            // height.
            if (MenuPodium.me)
                camControl.target_pos.y = MenuPodium.me.transform.position.y;
            camControl.body_aabb = Cam.getAABBFromCar(body);
        }

        fixCar.gameObject.SetActive(MenuEsc.editCarInSceneGarage != null);

    }

    internal void OnEnable()
    {
        base.OnEnable();
        me = this;
        nTime.UpTimeScale();
    }
    void OnDisable()
    {
        if (me == this)
            me = null;
        nTime.UpTimeScale();

        // Disabling counts as closing: the object is destroyed, which runs OnDestroy's cleanup of
        // input, references and the instance count.
        Destroy(gameObject);
    }
    void OnDestroy()
    {
        if (car && car.input)
            car.input.buts.isInputBlocked = false;
        car = null;
        carMat = null;
        createdCount--;

        hCursor.CheckState();
    }
    void Update()
    {
        if (!car)
            return;

        // A dead car closes the garage: sub-menus are popped until this one is on top, tuning is
        // reverted through the buy state, then one more back press closes the garage.
        if (car.isDead)
        {
            while (top_panel.cur != this)
                top_panel.BackPressed();
            wasState.ResetCarTuning();
            top_panel.BackPressed();
            return;
        }

        // Cuts X and Z velocity by 20% each frame while the body is awake; vertical speed is kept.
        if (!car.body.IsSleeping())
            car.body.velocity = Vector3.Scale(car.body.velocity, new Vector3(0.8f, 1, 0.8f));

        var cam = Cam.me;
        if (!wasInit)
        {
            wasInit = true;
            // The camera rotation on the first frame with a car becomes the start of the intro
            // turn.
            wasCamRot = cam.root_node.GetRotW();
        }

        // Pickers are pushed to the material every frame, so edits show at once; the texture is
        // cleared before Apply.
        if (carMat)
        {
            carMat.body.color = bodyColor.GetColor();
            carMat.body.Mettalic = bodyColor.GetMettalic();
            carMat.body.Gloss = bodyColor.GetGloss();
            carMat.wheel.color = wheelColor.GetColor();
            carMat.wheel.Mettalic = wheelColor.GetMettalic();
            carMat.wheel.Gloss = wheelColor.GetGloss();

            carMat.texture = null;


            carMat.Apply();
        }

        if (Input.GetKeyDown(KeyCode.Mouse0))
        {
            isMousePressOnUI = nHelp.isMouseIntersect(root, Input.mousePosition) || MenuSliderPanel.IsUnderMouse(Input.mousePosition) || MenuColorPicker.IsUnderMouse(Input.mousePosition);
        }

        if (startCamRotate >= 0)
        {
            // Slerps from the start rotation to the car heading turned 120 degrees about Y,
            // keeping only the yaw. For example, 750 units after start gives dt 0.5, which is
            // halfway; once dt passes 1 the turn is marked done.
            var dt = (nTime.Game - startCamRotate) / 1500;
            var wasDir = car.body_rot * Quaternion.Euler(0, 120, 0);
            var newRot = Quaternion.Slerp(wasCamRot, wasDir, Mathf.Clamp01(dt));
            cam.root_node.SetRotW(Quaternion.Euler(0, newRot.eulerAngles.y, 0));
            startCamRotate = dt > 1 ? -1 : startCamRotate;
        }

        UpPaint();

        // Online clients resend the in-garage command whenever more than 40000 has passed on the
        // nTime.Ms clock.
        if (NetManager.isOnlineClient && nTime.Ms - lastSendDontKillMeOnline > 40000)
        {
            lastSendDontKillMeOnline = nTime.Ms;
            InputControl.GetFirstUser().netInput.Cmd_InGarageDontKillMe();
        }
    }

    void FixedUpdate()
    {
        if (car)
            car.FrezeeMoveByXZ(0.93f, 0.1f);
        // The second axis is negated before it goes to the camera turn.
        Cam.me.turn(InputBut.GetAxisStatic(true), -InputBut.GetAxisStatic(false), false);
    }

    float lastSendDontKillMeOnline;
    /// <summary>
    /// Binds the garage to a car and creates the buy state used later to show the purchase or reset
    /// tuning. Pickers, the sprite grid and the last paint selection are set up only when the
    /// material or paint components exist.
    /// </summary>
    public void Init(CarControl setCar)
    {
        car = setCar;
        wasState = new CarGarageUI_Buy(car);
        carMat = car.GetComponent<CarMaterial>();
        carPaint = car.GetComponent<CarPaintItems>();

        if (carMat)
        {
            bodyColor.SetColor(carMat.body.color);
            bodyColor.SetMettalic(carMat.body.Mettalic);
            bodyColor.SetGloss(carMat.body.Gloss);

            wheelColor.SetColor(carMat.wheel.color);
            wheelColor.SetMettalic(carMat.wheel.Mettalic);
            wheelColor.SetGloss(carMat.wheel.Gloss);
        }

        if (carPaint)
        {
            InitPaintSprites();

            var l = nHelp.Last_NoAlloc(carPaint.items);

            // Unlike SetEditItem, this neither writes back into a previous selection nor starts
            // the colour flash.
            SetLastSetItem(l);
        }
    }

    private void CarPaint_EditItemToUI()
    {
        var ed = editItem;
        if (ed == null)
            return;

        paintColor.SetColor(ed.color);
        paintRotate.SetCur(ed.rot.z);
        paintSize.SetCur(ed.size_y);
        // The aspect slider is optional.
        if (paintAcpect)
            paintAcpect.SetCur(ed.acpect);
        paintSymetry.SetBool(ed.isSymetry);
        paintFlipX.SetBool(ed.isFlipX);
        paintFlipY.SetBool(ed.isFlipY);
        paintDepth.SetCur(ed.depth);
    }
    private void CarPaint_UI2EditEitem()
    {
        var ed = editItem;
        if (ed == null)
            return;

        ed.color = paintColor.GetColor();
        ed.isSymetry = paintSymetry.GetBool();
        ed.isFlipX = paintFlipX.GetBool();
        ed.isFlipY = paintFlipY.GetBool();
    }

    internal void SetEditItem(CarPaintItems.Item set)
    {
        if (editItem != null)
            CarPaint_UI2EditEitem();

        editItem = set;

        if (editItem != null)
        {
            CarPaint_EditItemToUI();
            paintTimeChange = nTime.Game;
        }
    }
    internal void SetLastSetItem(CarPaintItems.Item setItem)
    {
        editItem = setItem;
        CarPaint_EditItemToUI();
    }
    public void CarPaint_Finish()
    {
        SetEditItem(null);
    }
    public void CarPaint_Clone()
    {
        // The controls are flushed first so the clone copies the latest edits; SetEditItem flushes
        // again into the original before it selects the clone.
        CarPaint_UI2EditEitem();

        SetEditItem(carPaint.Clone(editItem));
    }
    public void CarPaint_Delete()
    {
        // Selects whatever Remove returns; when nothing stays selected, the finish button is
        // activated.
        SetEditItem(carPaint.Remove(editItem));
        if (editItem == null)
            paintFinish.MakeActive(true);
    }

    public void CarPaint_MoveUp()
    {
        carPaint.Move(editItem, true);
    }
    public void CarPaint_MoveDown()
    {
        carPaint.Move(editItem, false);
    }
    public void CarPaint_SelectNext()
    {
        SetEditItem(carPaint.SelectChange(editItem, true));
    }
    public void CarPaint_SelectPrev()
    {
        SetEditItem(carPaint.SelectChange(editItem, false));
    }

    void UpPaint()
    {
        var ed = editItem;
        if (ed == null)
        {
            paintLayerText.text = "...";
            return;
        }
        int index = carPaint.items.IndexOf(ed) + 1;
        paintLayerText.text = index + " / " + carPaint.items.Count;
        circleCount.SetCount(carPaint.items.Count);
        circleCount.SetSelect(index - 1);

        RayCastAlign(ed);

        CarPaint_UI2EditEitem();

        // For 1500 units after selection, the colour blends toward its inverse by |sin(alpha*30)|,
        // which gives about 9.5 pulses. Each frame starts from the picker colour that
        // CarPaint_UI2EditEitem has just restored, so the blend does not compound, and the colour
        // is plain again once the flash stops.
        if (paintTimeChange > Mathf.Epsilon)
        {
            float alpha = (nTime.Game - paintTimeChange) / 1500;
            if (alpha > 1 || editItem == null)
                paintTimeChange = 0;
            else
            {
                var wasCol = editItem.color;
                float lerp = Mathf.Abs(Mathf.Sin(alpha * 30));
                editItem.color = nHelp.Blend(wasCol, new Color(1 - wasCol.r, 1 - wasCol.g, 1 - wasCol.b, 1 - wasCol.a), lerp);
            }
        }

        carPaint.UpImage();
    }
    internal Paint2Texture paint2texture;
    void RayCastAlign(CarPaintItems.Item cur)
    {
        CheckStartAlign();

        if (!isStartAlignMouse0 && isStartAlign_FingerID == -1)
            return;

        paint2texture.lastTimeModifBox = nTime.Ms;
        var mPos = isStartAlign_FingerID == -1 ? Input.mousePosition.toXY() : hInput.TouchByFingerId(isStartAlign_FingerID).position;
        // The pointer is converted to viewport coordinates by dividing by the screen size.
        var ray = Cam.me.unityCam.ViewportPointToRay(new Vector3(mPos.x / Screen.width, mPos.y / Screen.height, 0));
        RaycastHit hit = default(RaycastHit);
        if (hPhysics.RaycastNoTriggers(ray, ref hit, 15))
        {
            if (hit.rigidbody != car.body)
                return;

            cur.pos = nHelp.worldPositionToLocal(car.tr_view, hit.point);
            cur.rot = new Vector3(0, 0, 0);
            var look = car.body_rot * Vector3.back;
            // Surfaces facing mostly up or down (|normal·up| > 0.7) get a top-down rotation,
            // flipped 180 about Z within 35 degrees of the top or on the z < 0 half. Faces nearly
            // side-on to the car's back direction turn ±90 by the sign of x. Others turn 180 only
            // within 80 degrees of tr_view.forward.
            if (Mathf.Abs(Vector3.Dot(hit.normal, Vector3.up)) > 0.7f)
            {
                if (Vector3.Angle(cur.pos.normalized, Vector3.up) < 35 || cur.pos.z < 0)
                {
                    cur.rot = new Vector3(90, 180, -180);
                }
                else
                    cur.rot = new Vector3(90, 180, 0);
            }
            else if (Mathf.Abs(Vector3.Dot(hit.normal, look)) < 0.3f)
                cur.rot = new Vector3(0, cur.pos.x < 0 ? 90 : -90, 0);
            else
            {
                var angle = Vector3.Angle(hit.normal, car.tr_view.forward);
                if (angle < 80)
                    cur.rot = new Vector3(0, 180, 0);
            }

        }
    }

    #region Paint methods
    void CheckStartAlign()
    {
        if (isCanStartAlign)
        {
            isStartAlignMouse0 = false;
            isStartAlign_FingerID = -1;
            for (int i = 0; i < Input.touchCount; i++)
            {
                var touch = Input.GetTouch(i);
                if (touch.phase == TouchPhase.Began)
                {
                    isStartAlign_FingerID = touch.fingerId;
                    break;
                }
            }

            if (isStartAlign_FingerID == -1 && Input.GetMouseButton(0))
                isStartAlignMouse0 = true;

            if (isStartAlignMouse0 || isStartAlign_FingerID != -1)
                isCanStartAlign = false;
        }

        isStartAlignMouse0 = isStartAlignMouse0 && Input.GetMouseButton(0);

        if (isStartAlign_FingerID != -1 && !nHelp.isPressed(hInput.TouchByFingerId(isStartAlign_FingerID)))
            isStartAlign_FingerID = -1;
    }

    void InitPaintSprites()
    {
        float x = 0;
        float y = 0;
        var src = paintSpriteSrc;
        var sizeRt = src.GetComponent<RectTransform>().sizeDelta;
        var sizeMaxX = src.transform.parent.GetComponent<RectTransform>().sizeDelta.x;

        if (CarPaintSprites.me)
        {
            var folders = CarPaintSprites.me.folders;

            var countSpriteLine = (int)(sizeMaxX / sizeRt.x);
            var stepX = (sizeMaxX - sizeRt.x * countSpriteLine) / (countSpriteLine + 1);
            x = stepX;
            foreach (var folder in folders)
                foreach (var sprite in folder.sprites)
                {
                    var _new = Instantiate(src, src.transform.parent);
                    nHelp.SetGlobalTr(_new.transform, nHelp.GetGlobalTr(src.transform));
                    _new.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
                    _new.GetComponent<RectTransform>().sizeDelta = sizeRt;
                    x += sizeRt.x + stepX;
                    if (x + sizeRt.x >= sizeMaxX + 5)
                    {
                        x = stepX;
                        y -= sizeRt.y + stepX;
                    }
                    _new.SetSprite(sprite);
                }
        }

        // The template and the picker panel are hidden after the copies are built.
        paintSprites.gameObject.SetActive(false);
        src.gameObject.SetActive(false);
    }

    public void PaintOnShow()
    {
        if (carPaint.items.isEmpty())
            PaintAddNew();
        else
            SetEditItem(carPaint.items.Last());
    }
    public void PaintAddNew()
    {
        paintShowAsAdd = true;
        paintSprites.gameObject.SetActive(!paintSprites.gameObject.activeInHierarchy);
    }
    public void PaintShowSelect()
    {
        paintShowAsAdd = false;
        paintSprites.gameObject.SetActive(!paintSprites.gameObject.activeInHierarchy);
    }
    #endregion


    CarGarageUI_Buy wasState;

    #region Buy
    internal EventCarGarage eventCarGarage;
    MenuBuy buy;
    [SerializeField] Sprite fixCarSprite;
    [SerializeField] MenuButton fixCar;
    public void FixCar()
    {
        buy = Instantiate(Nuligine.me.ui.menuBuy, GameUI.me.rectUI);
        buy.set_text = buy.window_txt.text = "FixCar";
        buy.AddIfNotExits(fixCarSprite, 1500, true, "FixCar", fixCarSprite);
        buy.eventBuy = () =>
        {
            bool buySuccess = false;

            foreach (var item in buy.items)
                if ((item.obj as Sprite) == fixCarSprite && item.isActive())
                    buySuccess = true;

            if (buySuccess)
            {
                car.FixIt(false);
                if (car.net_control)
                    car.net_control.Cmd_FixIt();
            }
            buy = null;
        };
        buy.eventClose = () =>
        {
            buy = null;
        };
        buy.gameObject.SetActive(true);
    }
    #endregion




    public void Finish()
    {
        Destroy(gameObject);
    }
}
