/*
 * An extension that starts a UnityWebRequest and lets callers await it, checking every 10 ms. It
 * returns on completion without looking at errors.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

internal static class UnityWebRequestEtend {
    public static async Task SendAwait(this UnityWebRequest req) {
        var res = req.SendWebRequest();
        while (true) {
            if (res.isDone)
                return;
            await Task.Delay(10);
        }
    }
}
