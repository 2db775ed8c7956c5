/*
 * After each clone is made, gives its Mis_Bot, on the clone or a child, a random skin from Skins.
 * The int Range excludes Count, so every index is valid.
 */
using System.Collections.Generic;
using UnityEngine;

public class Mis_CloneMisBot : Mis_CloneObject
{
    public List<string> Skins;

    protected override void ChangeClonedObject(GameObject obj)
    {
        base.ChangeClonedObject(obj);
        var bot = obj.GetComponent<Mis_Bot>();
        if (!bot)
        {
            bot = obj.GetComponentInChildren<Mis_Bot>();
        }

        string skin = Skins[UnityEngine.Random.Range(0, Skins.Count)];
        bot.skin = skin;
    }
}
