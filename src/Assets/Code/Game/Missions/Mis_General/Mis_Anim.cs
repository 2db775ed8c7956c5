/*
 * Ends a mission animation by removing the current mission and destroying this object, then runs
 * the optional callback and pays add_money when it is nonzero.
 */
using UnityEngine;

public class Mis_Anim : MonoBehaviour
{
    public delegate void CallBack();
    public CallBack complite_call_back;

    internal int add_money;
    internal string money_from;

    public void Complite()
    {
        EventsList.RemoveCurrentMission();
        Destroy(gameObject);
        if (complite_call_back != null)
            complite_call_back();

        if (add_money != 0)
            Money.Add(add_money, money_from, true);
    }
}
