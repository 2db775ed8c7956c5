/*
 * Runs a car showroom spot: each instance shows one car and sells it, and a static list of bought
 * car names is shared by all spots and stored in PlayerPrefs. Awake loads the list, strips the
 * placeholder mesh from the "CarPos" child, marks the spot as sold if its car is already owned,
 * and hides the spot. Once the spot is shown, Update waits for the car control to load, then
 * spawns the car at CarPos, locked unless bought. A player entering the trigger opens a buy menu.
 * Confirming the buy records the name, saves, and unlocks the car.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;

public class CarSell : MonoBehaviour
{
    /// <summary>
    /// Names of owned cars. It is filled from PlayerPrefs by Load and written back by Save.
    /// </summary>
    public static List<string> alreadyBuy = new List<string>();
    /// <summary>
    /// Calls Load on every check, but Load reads PlayerPrefs only while the list is empty, so later
    /// calls cost only a list lookup.
    /// </summary>
    public static bool isBuyIt(string carName)
    {
        Load();
        return alreadyBuy.isExists(carName);
    }

    MenuBuy buy;
    public string file_guid;
    public string file_name;
    public bool canUse;
    internal CarControl useCar;
    internal Transform CarPos;
    internal TrafficItem CreatedItem;
    InputControl entered;
    ObscuredInt cost;
    bool useCoins;
    TrafficItem carItem;
    bool isBuy;
    void Awake()
    {
        // The spot starts unusable and inactive. CarSellArea turns it on later through SetCanUse.
        canUse = false;
        CarPos = transform.Find("CarPos");
        if (Application.isPlaying)
        {
            Load();
            Destroy(CarPos.GetComponent<MeshRenderer>());
            Destroy(CarPos.GetComponent<MeshFilter>());
            // An owned car gets its collider and "mesh" child removed here, so its trigger never
            // opens the buy menu.
            if (isBuyIt(file_name)) AlreadyBuy();
            gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Calls that repeat the current state are ignored. Disabling hides the spot and releases the
    /// car only if a car was spawned. The car object is also hidden when its control has no child
    /// controls. Clearing carItem lets Update spawn it again when the spot is next enabled.
    /// </summary>
    public void SetCanUse(bool set)
    {
        if (canUse == set) return;
        canUse = set;
        if (canUse) gameObject.SetActive(true);
        else
        {
            if (carItem)
            {
                gameObject.SetActive(false);
                if (carItem.control.child_controls.isEmpty()) carItem.gameObject.SetActive(false);
                carItem = null;
            }

        }
    }

    /// <summary>
    /// Polls each frame until a car is spawned, then stops through the early return.
    /// </summary>
    void Update()
    {
        if (carItem) return;
        if (!carItem && ControlArray.byType(ControlArray.Type.Car))
        {
            ControlArray ctrlArray = ControlArray.byType(ControlArray.Type.Car);
            for (int i = 0, cnt = ctrlArray.controls.Count; i < cnt; ++i)
            {
                ControlArray.ControlItem control = ctrlArray.controls[i];
                if (control.name == file_name)
                {
                    // If the matching control is not loaded yet, this starts loading and leaves
                    // the frame. A later frame finds it loaded and breaks out to spawn. If no
                    // control matches the name, spawning is still attempted.
                    if (!control.isLoaded()) control.LoadControl();
                    else break;
                    return;//Если еще не загрузилось... то сюда и не заходим
                }
            }
            carItem = ctrlArray.GetOrCreateByName(file_name);
            if (carItem)
            {
                CarControl c = carItem.control as CarControl;
                // Lifted one unit above CarPos.
                c.Align(CarPos.position + Vector3.up, CarPos.rotation, 8);
                CarMaterial m = carItem.control.GetComponent<CarMaterial>();
                if (m != null)
                    m.RandomTextureIfPossible();
                // The car stays locked until the spot is bought. holdNotBackToCach keeps it held
                // while shown.
                carItem.control.isLocked = !isBuy;
                carItem.holdNotBackToCach = true;
                // Price and currency come from the car's view and are passed to the buy menu when
                // it opens.
                cost = c.view.useSafeCost;
                useCoins = c.view.useCoins;
                carItem.gameObject.SetActive(true);
                // An owned car is given to the first user's input. An unowned car has no input
                // owner.
                c.inputOwner = isBuyIt(file_name) ? InputControl.firstUser : null;

            }
        }
    }

    /// <summary>
    /// The menu opens only after a car is spawned, and only for colliders that resolve to a user's
    /// input.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        if (!carItem) return;
        InputControl t = hPhysics.TryGetHandleInput_FromUser(col);
        if (!t) return;
        entered = t;
        SetVisibleUI(true);
    }

    /// <summary>
    /// Only the same input that opened the menu closes it on exit.
    /// </summary>
    void OnTriggerExit(Collider col)
    {
        if (entered && hPhysics.TryGetHandleInput_FromUser(col) == entered)
        {
            entered = null;
            SetVisibleUI(false);
        }
    }
    /// <summary>
    /// Creates the menu only when none exists and destroys it only when one does, so repeated calls
    /// are harmless.
    /// </summary>
    void SetVisibleUI(bool setVisible)
    {

        if (setVisible && buy == null)
        {
            buy = Instantiate(Nuligine.me.ui.menuBuy, GameUI.me.rectUI);
            buy.set_text = buy.window_txt.text = "Buy Car";
            buy.AddIfNotExits(this, cost, useCoins, "car");
            // The buy goes through only if an active menu entry still points to this spot. The
            // reference is cleared either way.
            buy.eventBuy = () =>
            {
                bool needBuy = false;
                foreach (var item in buy.items)
                {

                    if (item.obj as CarSell == this && item.isActive())
                        needBuy = true;
                }
                if (needBuy)
                {
                    BuyCar(file_name);
                    AlreadyBuy();
                    // This destroys the menu and clears buy before the lambda ends.
                    SetVisibleUI(false);
                }
                buy = null;
            };
            buy.eventClose = () =>
              {
                  buy = null;
              };
            buy.gameObject.SetActive(true);
        }
        if (!setVisible && buy != null)
        {
            Destroy(buy.gameObject);
            buy = null;
        }
    }

    internal void Resume()
    {
        SetVisibleUI(false);
    }
    /// <summary>
    /// Saving and the "BuyCar" analytics event happen only when AddIfNotExits returns true, so
    /// buying a name twice is recorded once.
    /// </summary>
    internal static void BuyCar(string carName)
    {
        
        if (alreadyBuy.AddIfNotExits(carName))
        {
            Save();
            UnityEngine.Analytics.Analytics.CustomEvent("BuyCar", new Dictionary<string, object> { { "car", carName } });
        }
    }
    /// <summary>
    /// Removing the collider stops later trigger events. Unlocking happens here only if the car is
    /// already spawned. Otherwise Update applies isBuy when it spawns the car.
    /// </summary>
    void AlreadyBuy()
    {
        Destroy(GetComponent<Collider>());
        Destroy(transform.Find("mesh").gameObject);
        isBuy = true;
        if (carItem)
            carItem.control.isLocked = false;
    }

    /// <summary>
    /// Joins the names with '*'. For example, ["A","B"] is stored as "A*B". Load reverses this by
    /// splitting, so a name must not contain '*' to survive a round trip. An open car preview is
    /// refreshed afterwards.
    /// </summary>
    public static void Save()
    {
        string s = "";
        for (int i = 0; i < alreadyBuy.Count; i++) s += alreadyBuy[i] + (i + 1 == alreadyBuy.Count ? "" : "*");
        PlayerPrefs.SetString("CarSell", s);
        PlayerPrefs.Save();
        if (EditCar_Preview.me)
            EditCar_Preview.me.UpCarOwn();
    }
    internal static void Load()
    {
        if (alreadyBuy.isEmpty() && PlayerPrefs.HasKey("CarSell"))
            alreadyBuy = PlayerPrefs.GetString("CarSell").Split('*').ToList();
    }
}
