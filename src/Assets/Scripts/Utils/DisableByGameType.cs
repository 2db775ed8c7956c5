/*
 * On each enable, compares type with GameType.curType and deactivates customeTarget, or this
 * object when none is set, if the result matches the chosen Method. It never activates anything,
 * so a target switched off here stays off until other code turns it on.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableByGameType : MonoBehaviour
{

    public GameType.Type type;
    public Method method;
    public GameObject customeTarget;
    public enum Method
    {
        DisableIfEqual,
        DisableIfNotEqual,
    }

    void OnEnable()
    {
        var t = customeTarget ? customeTarget : gameObject;
        var equal = (type == GameType.curType);
        if (equal && method == Method.DisableIfEqual) t.SetActive(false);
        else if (!equal && method == Method.DisableIfNotEqual) t.SetActive(false);
    }
}
