/*
 * Once per second it reads the remote "Privace" string until one is found, and shows the button
 * only while that link is non-empty; PressOpen opens the link.
 */
using UnityEngine;

public class PrivacePolitcs : MonoBehaviour
{
    float lastTimeUp;
    public GameObject button;
    string link;

    void Update()
    {
        if (nTime.Ms_thisFrame - lastTimeUp <= 1000f)
            return;
        lastTimeUp = nTime.Ms_thisFrame;
        if (string.IsNullOrEmpty(link))
            link = RemoteSettings.GetString("Privace");
        button.SetActive(!string.IsNullOrEmpty(link));
    }

    public void PressOpen()
    {
        Application.OpenURL(link);
    }
}
