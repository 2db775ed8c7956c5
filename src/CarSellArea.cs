/*
 * Switches the car spots under this object on and off as players enter and leave its trigger, but
 * only in single-player mode. All enabled areas sit in a static registry so that
 * OnlineOfflineWasChanget can re-check the mode for each one. The area counts the inputs inside
 * it. Only the change from empty to occupied, or back, shows or hides its children and calls
 * SetCanUse on every CarSell below it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarSellArea : MonoBehaviour
{
    private static List<CarSellArea> _items = new List<CarSellArea>();
    private bool _canUse;
    /// <summary>
    /// Inputs currently inside the trigger. Add does not check for duplicates, so an input that
    /// enters through two colliders counts twice.
    /// </summary>
    List<InputControl> enterInputs = new List<InputControl>();
    void OnEnable()
    {
        _items.AddIfNotExits(this);
        // Children start hidden until a player enters.
        for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.SetActive(false);
        UpdateActiveInOnline();
    }

    void OnDisable()
    {
        enterInputs.Clear();
        // Remove returns false when the area was already removed, so OnDestroy calling this after
        // OnDisable does the hiding only once.
        if (_items.Remove(this))
        {
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.SetActive(false);
        }
    }
    void OnDestroy()
    {
        OnDisable();
    }

    internal static void OnlineOfflineWasChanget()
    {
        for(int i = 0; i < _items.Count; i++) _items[i].UpdateActiveInOnline();
    }

    /// <summary>
    /// Leaving single-player mode while players are inside drops them and hides the spots. The
    /// minimap icon is shown only when the area can be used.
    /// </summary>
    internal void UpdateActiveInOnline()
    {
        _canUse = NetManager.isSingleMode;
        if (!_canUse && enterInputs.Count > 0)
        {
            enterInputs.Clear();
            ShowSell(false);
        }
        GetComponent<MiniMap_Icon>().enabled = _canUse;
    }

    void OnTriggerEnter(Collider col)
    {
        if(!_canUse)return;
        InputControl control = hPhysics.TryGetHandleInput_FromUser(col);
        if (control) UpEnterCount(control, true);
    }

    void OnTriggerExit(Collider col)
    {
        if(!_canUse) return;
        if (enterInputs.Count > 0)
        {
            InputControl control = hPhysics.TryGetHandleInput_FromUser(col);
            if (control) UpEnterCount(control, false);
        }
    }


    /// <summary>
    /// Prunes inputs that were destroyed or deactivated, stepping i back after each removal so no
    /// entry is skipped. The visibility changes only when the count crosses zero. For example, with
    /// 1 input inside, an exit gives 0 and hides the spots; a second input entering gives 2 and
    /// changes nothing.
    /// </summary>
    void UpEnterCount(InputControl input, bool isEnter)
    {
        int bfr = enterInputs.Count;
        if (isEnter) enterInputs.Add(input);
        else enterInputs.Remove(input); 
        for (int i = 0; i < enterInputs.Count; i++)
        {
            InputControl t = enterInputs[i];
            if (!t || !t.gameObject.activeInHierarchy)
            {
                enterInputs.Remove(t);
                i--;    
            }    
        }
        if ((bfr == 0 && enterInputs.Count > 0) || (bfr > 0 && enterInputs.Count == 0))
            ShowSell(enterInputs.Count > 0);
    }

    void ShowSell(bool show)
    {
        for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.SetActive(show);
        // The true argument also finds inactive CarSell components.
        foreach (var t in GetComponentsInChildren<CarSell>(true))
        {
            t.SetCanUse(show);
        }
    }

}
