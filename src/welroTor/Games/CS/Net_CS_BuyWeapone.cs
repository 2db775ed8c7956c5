/*
 * Runs the client-side weapon purchase panel. The first time it is shown, it builds three columns
 * (Guns, Light, Hi) from a hidden template. Each column clones an item row for every synced weapon
 * of that group, sorted by price. Picking a row toggles it as the group's single selection and
 * calls UpPriceUI, which totals the selections across groups, refreshes the money texts and the
 * continue button, and tells each row whether it is still affordable given what the other groups
 * already spend. Update re-runs UpPriceUI whenever the local player's money changes. PressContinue
 * sends the selected weapon types to the server and hides the panel.
 */
using System.Collections.Generic;
using OrbCreationExtensions;
using UnityEngine;
using UnityEngine.UI;

public class Net_CS_BuyWeapone : MonoBehaviour
{
    [System.Serializable]
    public class Group
    {
        public GameObject              go;
        public WeaponeInfo.Group       group;
        public Net_CS_BuyWeapone       parent;
        public Net_CS_BuyWeaponeItem   selectItem;
        public List<Net_CS_BuyWeaponeItem>   items = new List<Net_CS_BuyWeaponeItem> ();

        internal Group (Net_CS_BuyWeapone setParent, GameObject setGo, WeaponeInfo.Group setGroupType)
        {
            parent = setParent;
            go     = setGo; 
            go.SetActive (true);
            group  = setGroupType;
            // The column caption is the enum name of the weapon group.
            go.FindFirstChildWithName ("txt").GetComponent <Text>().text = group.ToString();

            // The row template inside the cloned column is found even while inactive and then
            // hidden; only clones made in CreateWeapones are activated, by SetGun.
            var baseItem = setGo.GetComponentInChildren <Net_CS_BuyWeaponeItem>(true);
            baseItem.gameObject.SetActive (false);

            CreateWeapones (baseItem);
        }

        void CreateWeapones (Net_CS_BuyWeaponeItem baseItem)
        {
            // The weapon list and prices come from the Net_CS above this panel in the hierarchy,
            // not from the cs field.
            var syncWeapones = parent.GetComponentInParent <Net_CS>().synkWeapones;
            foreach (var wepone in syncWeapones)
            {
                var info = Nuligine.me.weapones.TryFindByType (wepone.type);
                if ( info.group == group)
                {
                    var item = Instantiate (baseItem, baseItem.transform.parent);
                    item.SetGun (wepone, info, this);
                    items.Add  (item);
                }
            }

            // Sorts by price, highest first: prices 300, 1200 and 700 become 1200, 700, 300.
            items.Sort ((a, b) => b.price.CompareTo (a.price));

            for ( int i = 0; i < items.Count; i ++)
            {
                var rt = items[i].GetComponent <RectTransform>();
                // Each clone starts at the template's position and is pushed down by its index
                // times (height + 5); with a 40-unit row, the third row (i = 2) sits 90 units
                // lower.
                rt.anchoredPosition = new Vector2 (rt.anchoredPosition.x,
                                                   rt.anchoredPosition.y - i * ( rt.sizeDelta.y + 5)  );
            }
        }

        /// <summary>
        /// Keeps at most one selection per group: clicking the row that is already selected clears
        /// the selection, so no highlight stays on.
        /// </summary>
        internal void SetSelect (Net_CS_BuyWeaponeItem item)
        {
            if ( selectItem == item)
                item = null;
            selectItem = item;
            foreach (var p in items)
            { 
                p.imgSelect.SetActive (selectItem == p);
            }
            // Refreshes totals, affordability and the continue button after every change of
            // selection.
            parent.UpPriceUI();
        }

        internal void ResetSelect()
        {
             // Clears the group's selection; SetSelect(null) also refreshes the price UI.
             if ( items.NotEmpty ())
                  SetSelect (null);
        }
    }


    public Net_CS        cs;
    public GameObject    baseGroup;
    public Text          totalPriceTxt;
    public MenuButton    continueBut;

    public int           haveMoney;
    public Text          haveMoneyTxt;

    List <Group>         groups = new List<Group>();


    void Awake ()
    {
        // The group template stays hidden; each clone is activated in the Group constructor.
        baseGroup.gameObject.SetActive (false);
    }

    internal void SetVisible()
    {
        // The server never shows the purchase panel.
        if (NetManager.isServer)
            return;

        cs.stat.gameObject.SetActive (false);

        // Columns are built only on the first call; later calls reuse them and only clear their
        // selections, so each round starts with nothing chosen.
        if ( groups.isEmpty ())
        {
            AddGroup (WeaponeInfo.Group.Guns);
            AddGroup (WeaponeInfo.Group.Light);
            AddGroup (WeaponeInfo.Group.Hi);
        }

        gameObject.SetActive (true);

        foreach (var group in groups)
        {
            group.ResetSelect ();
        }

        MenuButtonEvent fcor = continueBut.GetComponentInChildren <MenuButtonEvent>();
        if ( fcor && fcor.focusManger)
        {
            fcor.focusManger.ResetActive ();
        }
    }


    void Update()
    {
        var player = cs.GetCurClientPlayer () as Net_CS.CsBasePlayer;
        // A missing player counts as 0 money, the same rule UpPriceUI uses, so the two values stay
        // comparable.
        if ( ((player == null)? 0 : player.money) != haveMoney)
        {
            UpPriceUI ();
        }
    }

    /// <summary>
    /// Latches true the first time a non-empty, affordable selection exists; nothing here clears
    /// it, so the continue button stays enabled after that.
    /// </summary>
    bool continueButWasActivated;

    void UpPriceUI()
    {
        var money  = cs.GetCurClientPlayer () as Net_CS.CsBasePlayer;
        int mvalue = (money == null)? 0 : money.money;

        if ( haveMoney != mvalue)
        {
            haveMoney    = mvalue;
            haveMoneyTxt.text =  hString.SeparateByStep (haveMoney.ToString(), 3, " ");
        }

        totalPriceTxt.text = hString.SeparateByStep (CalcTotalPrice().ToString(),  3, " ");

        if ( !continueButWasActivated &&
                CalcTotalPrice () > 0 &&
                haveMoney >= CalcTotalPrice ()
           )
        {
            continueButWasActivated = true;
        }


        // The button is enabled once the latch is set, or when no single item is affordable, so a
        // player with too little money can still go on without buying.
        if ( continueButWasActivated || !isHaveMoneyToBuySomeGuns())
        {
             continueBut.nowButtonDissabe = false;
        }
        else continueBut.nowButtonDissabe = true;

        foreach ( var group in groups)
        {
            // Money left for this group after the other groups' selections: with 3000 money, Guns
            // at 1000 and Light at 500 selected, Guns rows are judged against 2500 and Light rows
            // against 2000.
            int moneyWithoutMyItem = haveMoney - CalcTotalPrice (group);
            foreach(var item in group.items)
            {
                item.UpdateCanSelect(moneyWithoutMyItem, group.selectItem);
            }
        }
    }

    /// <summary>
    /// True as soon as any row in any group costs no more than the current money; with no rows it
    /// is false.
    /// </summary>
    bool isHaveMoneyToBuySomeGuns()
    {
        foreach (var group in groups)
        {
           foreach(var item in group.items)
           {
               if ( item.price <= haveMoney)
               {
                     return true;
               }
           }
        }

        return false;
    }

    /// <summary>
    /// Sums the selected prices, skipping ignoreGroup when one is given; with no groups or no
    /// selections the result is 0.
    /// </summary>
    int CalcTotalPrice(Group ignoreGroup = null)
    {
        int curTotalPrice = 0;

        foreach (var group in groups)
        {
            if ( group == ignoreGroup)
                continue;

            // A group with no selection adds 0.
            curTotalPrice += (group.selectItem)? group.selectItem.price : 0;
        }

        return curTotalPrice;
    }

    public void PressContinue()
    {
        // Only an online client with a first user sends the purchase; in every case the panel is
        // hidden at the end.
        if (InputControl.firstUser && NetManager.isOnlineClient )
        {
            var selectedWeapones = new List <Weapone.Type> ();

            foreach (var group in groups)
            {
                // Selected rows without weapon info are left out of the request.
                if (group.selectItem && group.selectItem.info)
                    selectedWeapones.Add (group.selectItem.info.type);
            }

            Net_CS cs = GetComponentInParent <Net_CS>();
            InputControl.firstUser.netInput.baseLobby_cmds
                                           .Cmd_CS_BuyGuns(cs.gameObject, selectedWeapones.ToArray());

            selectedWeapones.Clear();
        }

        gameObject.SetActive (false);
    }


    void AddGroup ( WeaponeInfo.Group setGroup)
    {
        var clone = Instantiate(baseGroup, baseGroup.transform.parent);
        var rt    = clone.GetComponent <RectTransform>();
        var group = new Group (this, clone, setGroup);

        // Columns are laid out left to right, each offset by its index times (width + 15); with a
        // 200-unit column, the third one (Count 2) moves 430 units right.
        rt.anchoredPosition = new Vector2(rt.anchoredPosition.x + (groups.Count * (rt.sizeDelta.x + 15)), rt.anchoredPosition.y);
        groups.Add  (group);
    }
}
