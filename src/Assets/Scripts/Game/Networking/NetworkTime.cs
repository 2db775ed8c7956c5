/*
 * Keeps a client's estimate of the server clock as a millisecond offset from the local clock.
 * While sync is pending, UpdateSend asks the server for its time through the client connection
 * that has authority. Each reply enters SetSynkTime, which corrects for half the round trip and
 * passes one offset sample to AddServerTimeOffset. The running average of the samples becomes
 * offset. After the eleventh sample sync ends, and from then on ServerTime returns more than a
 * fixed 0 on clients. Reset reopens sync and discards all samples.
 */
using UnityEngine;
using System.Collections; // для Coroutine - корутин
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Networking; // для Network функций

public class NetworkTime : NetworkBehaviour
{
    public static int offset;
    static List<float> serverOffsets = new List<float>();
    static bool needUpdateOffset = true;
    internal static bool isReadyToUse { get { return !needUpdateOffset; } }
    static float lastReciveSelfMs;
    static float lastTimeAsk;


    internal static void Reset()
    {
        needUpdateOffset = true;
        lastReciveSelfMs = lastTimeAsk = 0;
        serverOffsets.Clear();
    }

    /// <summary>Время на сервере в милисекундах</summary>
    public static int ServerTime
    {
        get
        {
            if (NetManager.isServer)
                return (int)nTime.Ms;
            else
            {
                // Until sync completes, a client reports 0 rather than a time that has not been
                // synchronised.
                if (needUpdateOffset)
                    return 0;

                return (int)nTime.Ms + offset;
            }
        }
    }


    public static void UpdateSend()
    {
        if (!needUpdateOffset || !NetConnect.curConnect || !NetConnect.curConnect.hasAuthority)
            return;

        // Limits requests to one each time nTime.GameThisFrame has moved more than 100 since the
        // last one.
        if (nTime.GameThisFrame - lastTimeAsk > 100)
        {
            lastTimeAsk = nTime.GameThisFrame;
            NetConnect.curConnect.Cmd_SynkTime(nTime.Ms);
        }
    }

    internal static void SetSynkTime(float serverMs, float clientWasMs)
    {
        // A reply whose send time is older than the last accepted one is dropped, and so is any
        // reply that arrives after sync has ended.
        if (clientWasMs < lastReciveSelfMs || !needUpdateOffset)
            return;

        lastReciveSelfMs = clientWasMs;

        float clientMsNow = nTime.Ms;
        float diff = clientMsNow - clientWasMs; // запомнить какая задержка была вначале
        // Example: the request was sent at 1000, the reply arrives at 1200 carrying server time
        // 5000, so half the 200 round trip gives 5100 now and an offset of 3900.
        serverMs += diff / 2; // серверное время приведенное к нашему часу, выглядит так, будто за все время пока не получили ответ - все работало норм


        AddServerTimeOffset(serverMs - clientMsNow);
    }
    static void AddServerTimeOffset(float curOffset)
    {
        serverOffsets.Add(curOffset);

        float v = 0;
        float count = 0;

        for (int i = 0; i < serverOffsets.Count; i++)
        {
            v += serverOffsets[i];
            count++;
        }

        v /= count;
        offset = (int)v;

        // The eleventh sample ends sync, and the offset then stays fixed until Reset.
        if(serverOffsets.Count > 10)
        {
            needUpdateOffset = false;
            nTime.UpTime(); // render fix

            // обновить радиотрансляции чтобы они успели назваться в соответствии с серверным временем когда с ними взаимодействовали
            if (Radio.me)
                Radio.me.UpdateCurRadioStationPosTime();
        }
    }


    #region Network callbacks

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    { }
    public override void PreStartClient()
    {
    }

    #endregion
}
