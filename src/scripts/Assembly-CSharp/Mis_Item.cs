/*
 * Base of mission steps linked through activate_next; ActiveIt throws unless a subclass overrides
 * it.
 */
using System;
using UnityEngine;

public class Mis_Item : MonoBehaviour
{
    public Mis_Item activate_next;

    protected virtual void ActiveIt()
    {
        throw new Exception("no inplemented ActiveIt Class: " + this.GetType().Name);
    }
}
