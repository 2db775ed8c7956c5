/*
 * Drives the menu's 3D podium scene. It keeps the scene camera's field of view scaled by the menu
 * aspect factor and hides the body cover while the preview holds a car. It also gives the human,
 * car and gun sprites a stronger alpha while their escape-menu buttons are pressed under the
 * cursor. The buttons are found by name once the escape menu exists. The static reference to the
 * enabled instance lets CheckCanVisible hide the guns and sprites while the car or player editor
 * is open.
 */
using UnityEngine;

public class MenuPodium : MonoBehaviour
{
    internal static MenuPodium me;


    public Transform pos_human;
    public Transform pos_car;
    public Camera pos_cam;
    public float cam_fovy;
    public GameObject guns;
    public GameObject sprites;
    public GameObject bodyCover;

    public SpriteRenderer carSprite;
    public SpriteRenderer humanSprite;
    public SpriteRenderer gunSprite;

    MenuButton butPlayer;
    MenuButton butCar;
    MenuButton butGun;

    public CamCurrent camCur;
    float baseFovY;


    void Awake()
    {
        // Captured once, so the per-frame scaling in Update multiplies a fixed base instead of
        // compounding.
        baseFovY = camCur.unityCam.fieldOfView;
        pos_cam.enabled = false;
        InputControl pl = InputControl.GetFirstUser();
        // Placed 100 units above the first player's body, or above the origin when there is no
        // player.
        transform.position = pl ? pl.current.body_pos + new Vector3(0, 100, 0) : new Vector3(0, 100, 0);

        foreach (Decal decal in GetComponentsInChildren<Decal>(true))
            decal.EnableAlwaysActiveAndVisible();
    }
    void OnEnable()
    {
        me = this;
        needUpDecals = true;
    }
    void OnDisable()
    {
        me = null;
    }

    void OnDestroy()
    {
        OnDisable();
    }
    bool needUpDecals;
    void Update()
    {
        camCur.unityCam.fieldOfView = baseFovY   * Menu_RotCamUI.GetCamFovyAcpect();
        bodyCover.SetActive(!GetComponent<EditCar_Preview>().car);
        
        if (MenuEsc.me)
        {
            // Searched again while any of the three is missing, so a recreated escape menu is
            // picked up.
            if (!butPlayer || !butCar || !butGun)
            {
                butPlayer = Find(MenuEsc.me.transform, "But_Player").GetComponent<MenuButton>();
                butCar = Find(MenuEsc.me.transform, "But_Car").GetComponent<MenuButton>();
                butGun = Find(MenuEsc.me.transform, "But_Gun").GetComponent<MenuButton>();
            }
        }
       
        if (butPlayer)
        {
            SetColorAlpha(humanSprite, butPlayer.isNowPressed && butPlayer.lastUnderMouse);
            SetColorAlpha(carSprite, butCar.isNowPressed && butCar.lastUnderMouse);
            SetColorAlpha(gunSprite, butGun.isNowPressed && butGun.lastUnderMouse);
        }

    }

    /// <summary>
    /// Depth-first search through all descendants; returns the first match in child order, or null.
    /// </summary>
    Transform Find(Transform tr, string name)
    {
        for (int i = 0; i < tr.childCount; i++)
        {
            Transform ch = tr.GetChild(i);
            if (ch.name == name) return ch;
            ch = Find(ch, name);
            if (ch != null)
                return ch;
        }
        return null;
    }

    void SetColorAlpha(SpriteRenderer sp, bool isActive)
    {
       var col = sp.color;
        // Pressed and hovered gives alpha 0.1; otherwise 0.05.
        col.a = isActive ? 0.1f : 0.05f;
        sp.color = col;
    }

    public static void CheckCanVisible()
    {
        if (!me)
            return;
        // Both are visible only while neither editor UI instance exists.
        me.guns.SetActive(!EditCar_UI.me && !EditPlayer_UI.me);
        me.sprites.SetActive(!EditCar_UI.me && !EditPlayer_UI.me);
    }
}
