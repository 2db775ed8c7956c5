/*
 * Shows its texts one by one once a user input is found at its event point with a speed threshold
 * of 1.5. Each message's Yes callback opens the next one. Once a point is set, the mission removes
 * itself when the camera is more than 20 units away.
 */
using UnityEngine;

public class Mis_EarlyAcces : MissionBase {

    public string[] texts;

    EventPoint ourPoint;
    int curTextIndex;

    private void Update()
    {
        if (!ourPoint) return;
        var p = ourPoint.transform.position;
        if (hCamera.GetMinDist(ref p) > 20)
            EventsList.RemoveCurrentMission();
    }

    internal override void OnTriggerPointStay(EventPoint point, Collider coll) {
        if (!hPhysics.TryGetHandleInput_FromUser(coll, 1.5f))
            return;
        ourPoint = point;
        ShowCurText();
    }

    private void ShowCurText() {
        if (curTextIndex < texts.Length) {
            Mis_Message.Show(texts[curTextIndex], ShowCurText);
            curTextIndex++;
        }
    }
}
