/*
 * Turns the Control on this object into a police traffic AI: each Update it creates an AI input,
 * adds AI and AI_Police to it and removes itself, retrying next frame on failure.
 */
using UnityEngine;

public class SetPoliceLogic : MonoBehaviour
{
    private void Update()
    {
        var control = GetComponent<Control>();
        if (control)
        {
            control.input = InputControl.Create("Police traffic", InputControl.Type.Ai, control);
            if (control.input)
            {
                control.input.gameObject.AddComponent<AI>().InitAiHumanTraffic();
                control.input.gameObject.AddComponent<AI_Police>();
                Destroy(this);
            }
        }
    }
}
