/*
 * Arms a bot once it exists. A coroutine waits, one frame end at a time, until this object's
 * Mis_Bot has an item. It then takes the gun of WeaponeInfo.type on the bot's PlayerControl and
 * selects it.
 */
using System.Collections;
using UnityEngine;

public class Mis_Bot_WearWeapon : MonoBehaviour
{
    public WeaponeInfo WeaponeInfo;

    private Mis_Bot _bot;

    private void Start()
    {
        _bot = GetComponent<Mis_Bot>();
        StartCoroutine(SetWeapone());
    }

    private IEnumerator SetWeapone()
    {
        while (!_bot.item)
        {
            yield return new WaitForEndOfFrame();
        }

        var botController = _bot.item.control as PlayerControl;

        var newGun = botController.TakeGun(WeaponeInfo.type);

        botController.SetSelectWeapone(newGun);
    }
}
