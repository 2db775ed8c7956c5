/*
 * Drops a client's server connection when incoming traffic stalls. Each manual update compares the
 * transport's packet count for all hosts with the previous update's count and refreshes the
 * last-receive time when it grows. After more than 5000 ms without growth it marks a drop time,
 * and it stops the host once that mark is over 1000 ms old and more than ten silent updates have
 * passed.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NetClientAudoDropConnection : MonoBehaviour
{
    int lastClientInComintPacketsCount;
    float lastTimeClientReciveInComingPacktes;
    float timeMarkToDropConnect;
    int dropIterationCount;
    bool wasInited;
    bool skipOneFrameAfterFocus;

    int count;

    internal void UpdateManual()
    {
        if (NetManager.lastWasOnlineClient == false)
        {
            if (wasInited)
                Reset();
            skipOneFrameAfterFocus = false;
            return;
        }

        count = NetworkTransport.GetIncomingPacketCountForAllHosts();
        wasInited = true;

        float time = nTime.Ms;
        if (count > lastClientInComintPacketsCount)
        {
            int was = lastClientInComintPacketsCount;
            if (skipOneFrameAfterFocus)
            {
                Debug.Log("------ Skip one frame after focus, was " + was + " cur " + count);
                skipOneFrameAfterFocus = false;
            }
            else
                lastTimeClientReciveInComingPacktes = time;
        }
        else
        {
            if (time - lastTimeClientReciveInComingPacktes  > 5000)
            {
                skipOneFrameAfterFocus = false;

                // A value below 1 means no mark is set, since Reset puts it to 0.
                if (timeMarkToDropConnect < 1)
                    timeMarkToDropConnect = time;

                dropIterationCount++;

                // For example, with the mark at 10000 ms, the drop needs a time above 11000 ms and
                // at least the eleventh silent update.
                if (time - timeMarkToDropConnect > 1000 && dropIterationCount > 10)
				{
					string logMsg = "Auto Drop Connection to Server, because time last recive msg more than " + 5000 + " time: " + (time - lastTimeClientReciveInComingPacktes);
					Debug.Log(logMsg);

                    NetManager.me.StopHost(); // как только хост остановится протокол сбросится (NetworkServer.) + GetIncomingPacketCountForAllHosts. - по этому и обнуляем
                    Reset();

                    GameUI.me.ShowPopup(logMsg, 2, false);
                   
                }
            }
        }

        lastClientInComintPacketsCount = count;
    }

    internal void Reset()
    {
        wasInited = false;
        // With -1 stored, the first online update counts any packet total, even 0, as growth and
        // stamps the receive time.
        lastClientInComintPacketsCount = -1;
        lastTimeClientReciveInComingPacktes = 0;
        timeMarkToDropConnect = 0;
        dropIterationCount = 0;
        skipOneFrameAfterFocus = false;

    }



    void OnApplicationFocus(bool hasFocus)
    {
        skipOneFrameAfterFocus = true;
    }
}
