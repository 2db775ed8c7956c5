/*
 * Moves the object back and forth along `offset` on a sine wave around its starting local
 * position. The wave runs on game time, or on server time for an online client, and the offset is
 * turned by the starting local rotation.
 */
using System;
using UnityEngine;
using Random = System.Random;

public class Race_Dynamic_Move : MonoBehaviour
{
    public Vector3 offset;
    public float speed;
    Vector3 posBase;
    Quaternion rotRase;

    void Start()
    {
        posBase = transform.localPosition;
        rotRase = transform.localRotation;
    }

    void FixedUpdate()
    {
        float time = nTime.Game;

        if (NetManager.isOnlineClient)
        {
            time = (float)NetworkTime.ServerTime;
        }

        time /= 1000;

        // The sine keeps the shift between -offset and +offset, and `speed` scales how fast it
        // cycles.
        Vector3 tmp = Mathf.Sin(speed * (time)) * offset;
        transform.localPosition = this.posBase + this.rotRase * tmp;
    }
}
