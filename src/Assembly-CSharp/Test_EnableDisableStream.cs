/*
 * Debug buttons that toggle mip streaming and unused-mip discarding, step the streaming memory
 * budget, and load the "Misc" scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Test_EnableDisableStream : MonoBehaviour
{
	private void OnGUI()
	{
		int fontSize = GUI.skin.label.fontSize;
		GUI.skin.label.fontSize = 30;
		if (GUI.Button(new Rect(30f, 30f, 300f, 80f), QualitySettings.streamingMipmapsActive ? "Disable Mip Stream" : "Enable Mip Map Straem"))
		{
			QualitySettings.streamingMipmapsActive = !QualitySettings.streamingMipmapsActive;
		}
		if (GUI.Button(new Rect(30f, 150f, 300f, 80f), Texture.streamingTextureDiscardUnusedMips ? "Discard Disable!" : "Discard Enable"))
		{
			Texture.streamingTextureDiscardUnusedMips = !Texture.streamingTextureDiscardUnusedMips;
		}
		Rect position = new Rect(30f, 250f, 300f, 80f);
		// Steps the budget 10→20→30→40→50→10. Any other current value goes straight to 50.
		int num = (int)QualitySettings.streamingMipmapsMemoryBudget;
		int num2 = 50;
		if (num == 10)
		{
			num2 = 20;
		}
		if (num == 20)
		{
			num2 = 30;
		}
		if (num == 30)
		{
			num2 = 40;
		}
		if (num == 40)
		{
			num2 = 50;
		}
		if (num == 50)
		{
			num2 = 10;
		}
		if (GUI.Button(position, " Cur " + num + "Set Budget " + num2))
		{
			QualitySettings.streamingMipmapsMemoryBudget = num2;
		}
		if (GUI.Button(new Rect(30f, 350f, 300f, 80f), "Enter Game"))
		{
			SceneManager.LoadScene("Misc");
		}
		GUI.skin.label.fontSize = fontSize;
	}
}
