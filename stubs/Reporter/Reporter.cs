// Stand-in for the Unity Logs Viewer's Reporter component: keeps whether the log window is asked to show, draws nothing.
using UnityEngine;

public class Reporter : MonoBehaviour
{
	public bool show;

	public void doShow() => show = true;
}
