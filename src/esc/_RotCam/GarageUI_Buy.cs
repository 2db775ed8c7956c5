/*
 * Takes a snapshot of a car's paint state when the garage is entered, and charges for the changes
 * on leaving. The constructor stores clones of the paint layers, copies of the body and wheel
 * materials, and the car's XML. ShowBuy compares the current state with the snapshot and fills a
 * MenuBuy with lines for body paint (300), wheel paint (100), vinyl layers (50 each counted) and
 * every unowned vinyl. It returns true when there is nothing to buy. Confirming applies each line,
 * rolls back unchecked ones, saves ownership, and stores and reloads the XML. Reset reloads the
 * entry XML.
 */
using System.Linq;
using UnityEngine;

public class CarGarageUI_Buy
{
    private const int costOneItem = 50;
    private const int costPaintWheel = 100;
    private const int costPaintBody = 300;

    internal CarMaterial.Mat bodyMat = new CarMaterial.Mat();
    internal CarMaterial.Mat wheelMat = new CarMaterial.Mat();
    internal CarPaintItems.Item[] wasPaintItems;
    private CarControl car;
    private string _xmlWhenEnter;

    internal CarGarageUI_Buy(CarControl setCar)
    {
        car = setCar;
        // The snapshot holds Clone() results rather than the live layer references it was built
        // from.
        wasPaintItems = car.paintItems.items.ToArray();
        for (int i = 0; i < wasPaintItems.Length; i++)
            wasPaintItems[i] = wasPaintItems[i].Clone();
        bodyMat.CloneData(car.carMaterial.body);
        wheelMat.CloneData(car.carMaterial.wheel);
        _xmlWhenEnter = car.GetComponent<CarSaveLoad>().SaveXml().OuterXml;
    }

    /// <summary>  Show binues table, if nothing to buy return true</summary>
    public bool ShowBuy()
    {
        MenuBuy prefap = Nuligine.me.ui.menuBuy;
        // The prefab is deactivated first, so the new copy starts hidden while lines are added.
        // The copy is shown only if something is on the list.
        prefap.gameObject.SetActive(false);
        var buy = UnityEngine.Object.Instantiate(prefap, GameUI.me.rectUI);
        buy.set_text = "Save Car Tuning";
        Debug.Log("ShowBuy.isHavePaintChanges: " + isHavePaintChanges());

        BodyPaint(buy);
        BuyPaintItems(buy);
        WheelsPaint(buy);
        AddNotOwnWinils(buy);

        // With nothing changed the dialog is destroyed, and true tells the caller no purchase step
        // is needed.
        if (nHelp.isEmpty(buy.items))
        {
            Object.Destroy(buy.gameObject);
            return true;
        }
        buy.gameObject.SetActive(true);
        buy.eventBuy = () =>
        {
            buy.wasBeforeThisGropu = CarGarageUI.me.wasBeforeThisGropu;
            Debug.Log("Buy items");
            foreach (var i in buy.items)
                BuyItem(i);
            // Runs after BuyItem has marked checked vinyls as owned, so the layers removed are
            // those whose vinyl is still unowned and paid.
            RemoveNotOwnItems();
            CarPaintSprites.me.SaveOwn();
            CarSaveLoad sl = car.GetComponent<CarSaveLoad>();
            if (sl)
            {
                // The current state is saved and loaded straight back. That XML also becomes the
                // new point ResetCarTuning returns to.
                _xmlWhenEnter = sl.SaveXml().OuterXml;
                sl.LoadXml(_xmlWhenEnter);
                // Local save happens only for the first user's car or a car used in a menu.
                // Networked cars also send the XML through their net control.
                if ((car.inputOwner && car.inputOwner == InputControl.firstUser) || car.isUsedInMenu)
                    sl.Save();
                if (car.net_control)
                    car.net_control.Cmd_XmlData(_xmlWhenEnter);
            }
            Object.Destroy(CarGarageUI.me.gameObject);
        }; buy.eventResertAndGo2MainMenu = () =>
        {
            buy.wasBeforeThisGropu = CarGarageUI.me.wasBeforeThisGropu;
            ResetCarTuning();
            CarGarageUI.me.gameObject.SetActive(false);
        };
        return false;
    }

    internal void ResetCarTuning()
    {
        CarSaveLoad sl = car.GetComponent<CarSaveLoad>();
        if (sl)
            sl.LoadXml(_xmlWhenEnter);
    }

    private void RemoveNotOwnItems()
    {
        for (int i = 0; i < car.paintItems.items.Count; i++)
        {
            // After RemoveAt, i-- keeps the index in place so the layer that shifted into it is
            // not skipped.
            if (!car.paintItems.items[i].spriteInfo.isOwnOrZeroPrice())
            {
                car.paintItems.items.RemoveAt(i);
                i--;
            }
        }
    }

    private void BuyItem(MenuBuy_Item it)
    {
        if (it.obj is CarPaintSprites.SpriteInfo si)
            if (it.isActive())
                si.SetOwn();
        // Lines are matched by reference to the live materials. An unchecked paint line copies the
        // snapshot material back.
        if ((object)car.carMaterial.body == it.obj && !it.isActive())
            car.carMaterial.body.CloneData(bodyMat);
        if ((object)car.carMaterial.wheel == it.obj && !it.isActive())
            car.carMaterial.wheel.CloneData(wheelMat);
        if ((object)car.paintItems == it.obj)
        {
            if (!it.isActive())
                car.paintItems.items = wasPaintItems.ToList();
            else
            {
                if (car.paintItems.items.Count > 0)
                    Funnels.SetTuningNowIn(Funnels.Steps.st6_tuning_Save);
                if (car.paintItems.items.Count >= 10)
                    Funnels.SetTuningNowIn(Funnels.Steps.st7_tuning_Save_More10Layers);
            }
        }
    }

    private void AddNotOwnWinils(MenuBuy buy)
    {
        if (!isHavePaintChanges()) return;
        for (int i = 0; i < car.paintItems.items.Count; i++)
        {
            CarPaintItems.Item pi = car.paintItems.items[i];
            if (pi == null) continue;
            if (pi.spriteInfo == null) continue;
            if (!pi.spriteInfo.isOwnOrZeroPrice())
            {
                // Adds one line per unowned paid vinyl with its price and currency. The icon is
                // loaded from fullPath and inverted when the vinyl type is Vinil_Invert.
                var it = buy.AddIfNotExits(pi.spriteInfo, pi.spriteInfo.price, pi.spriteInfo.useCoins, "Vinyl", null);
                it.textureFromResource.SetTextureName(pi.spriteInfo.fullPath);
                Debug.Log("IsInv " + pi.spriteInfo.invert + " name " + pi.spriteInfo.texutreName);
                it.SetIconInvertColor(pi.spriteInfo.invert);
            }
        }
    }

    private void BodyPaint(MenuBuy buy)
    {
        if (bodyMat.isNotChanget(car.carMaterial.body))
            return;
        buy.AddIfNotExits(car.carMaterial.body, costPaintBody, true, "Paint Body", null);
    }

    private void WheelsPaint(MenuBuy buy)
    {
        if (wheelMat.isNotChanget(car.carMaterial.wheel))
            return;
        buy.AddIfNotExits(car.carMaterial.wheel, costPaintWheel, true, "Paint Wheels", null);
    }

    private void BuyPaintItems(MenuBuy buy)
    {
        if (!isHavePaintChanges()) return;

        // The line starts at cost 0. Its callback sets the real cost whenever the list changes:
        // for example, 4 layers with one using an unchecked unowned vinyl count 3, costing 150.
        MenuBuy_Item it = buy.AddIfNotExits(car.paintItems, 0, true, "Auto Init", null);
        it.eventListItemsWasChanget = () =>
        {
            int nItems = 0;
            for (int i = 0; i < car.paintItems.items.Count; i++)
                if (isNotSkipPaintItem(car.paintItems.items[i], buy))
                    nItems++;
            it.txt_name.text = "#[Paint Vinyls] (" + nItems + ")";
            it.SetCost(nItems * costOneItem, true);
        };
    }

    private bool isHavePaintChanges()
    {
        // Different lengths count as a change. Otherwise layers are compared by index, so
        // reordering also counts.
        if (wasPaintItems.Length != car.paintItems.items.Count) return true;
        for (int i = 0; i < wasPaintItems.Length; i++)
            if (wasPaintItems[i].isHaveChanges(car.paintItems.items[i]))
                return true;
        return false;
    }

    private bool isNotSkipPaintItem(CarPaintItems.Item item, MenuBuy buy)
    {
        // Owned or free layers always count. An unowned one counts only when a line for its vinyl
        // exists and is checked.
        if (item.spriteInfo.isOwnOrZeroPrice()) return true;
        for (int i = 0; i < buy.items.Count; i++)
            if ((buy.items[i].obj as CarPaintSprites.SpriteInfo) == item.spriteInfo)
                if (buy.items[i].isActive())
                    return true;
        return false;
    }

}
