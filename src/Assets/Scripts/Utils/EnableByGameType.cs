/*
 * On each enable, compares type with GameType.curType and activates customeTarget when the result
 * matches Method; it never deactivates. Without customeTarget the target is this object, which is
 * already active during OnEnable, so only a separate target shows a change.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnableByGameType : MonoBehaviour {

    public GameType.Type type;
    public Method method;
    public GameObject customeTarget;
    public enum Method
    {
        Enable_IfEqual,
        Enable_IfNotEqual,
    }
    void OnEnable()
    {
        var target = customeTarget ? customeTarget : gameObject;
        var equal = (type == GameType.curType);
        if (equal && method == Method.Enable_IfEqual) target.SetActive(true);
        else if (!equal && method == Method.Enable_IfNotEqual) target.SetActive(true);
    }
}
