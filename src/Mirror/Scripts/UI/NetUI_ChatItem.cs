/*
 * Shows one chat line in two text slots, left and right, and briefly highlights it when it is new.
 * Each slot is drawn by either a legacy Text or a TextMeshPro label, chosen per string by
 * hString.isSupportByOurFons. InitTextGetData must run before SetMsg, because it builds the static
 * TextGenerator and the settings that SetMsg uses to measure widths. SetMsg fills both slots, sets
 * their colours and positions, and sizes the background. Update then fades the background by
 * message age and switches the component off once the fade is over.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NetUI_ChatItem : MonoBehaviour
{
	public Image incomingBackGround;
	public Text nikName;
	public Text txt;
	[SerializeField]
	private TextMeshProUGUI nikNamePro;
	[SerializeField]
	private TextMeshProUGUI txtPro;
	/// <summary>
	/// Fade window, in the same units as nTime.Ms_thisFrame minus msg.timeAdded; for example, 1250
	/// elapsed gives alpha 1 - 1250/5000 = 0.75.
	/// </summary>
	const float hightLightNewMessagesTime = 5000;

	Color baseColor;

	void Awake()
	{
		// Keeps the original colour so that each frame scales its alpha from the start value
		// instead of compounding the last frame's fade.
		baseColor = incomingBackGround.color;
	}

	Text left { get { return nikName; } }
	Text right { get { return txt; } }
	TextMeshProUGUI leftPro { get { return nikNamePro; } }
	TextMeshProUGUI rightPro { get { return txtPro; } }

	internal RectTransform rect { get { return GetComponent<RectTransform>(); } }
	/// <summary>
	/// Shared by every item and null until InitTextGetData runs; the settings come from nikName's
	/// rect size.
	/// </summary>
	static TextGenerator textGen;
	static TextGenerationSettings generationSettings;

	void Update()
	{
		var c = baseColor;
		c.a *= GetIncomingAlpha();

		incomingBackGround.color = c;

		// A faded item stops updating; SetMsg calls Update directly, which turns it back on for a
		// fresh message.
		enabled = c.a > Mathf.Epsilon;

		incomingBackGround.gameObject.SetActive(enabled);
	}


	internal bool markAsUsed;
	internal NetChat.ChatMessageStruct msg;

	internal void InitTextGetData()
	{
		textGen = new TextGenerator();

		generationSettings = nikName.GetGenerationSettings(nikName.rectTransform.rect.size);
	}

	internal void SetMsg(NetChat.ChatMessageStruct setMsg)
	{
		msg = setMsg;
		var nameLeft = GetComponentInParent<NetChat>().isNikLeft;

		var nameCol = msg.color;
		nameCol.a = 0.9f;
		var txtCol = new Color(1, 1, 1, 0.9f);

		var leftStr = nameLeft ? msg.nikName : msg.message;
		var rightStr = nameLeft ? msg.message : msg.nikName;

		// Measured with the legacy Text settings whichever renderer shows the string; the right
		// slot starts 10 units past this width.
		var leftWidth = textGen.GetPreferredWidth(leftStr, generationSettings);
		if (hString.isSupportByOurFons(leftStr))
		{
			leftPro.enabled = true;
			left.enabled = false;
			leftPro.text = leftStr;
		}
		else
		{
			leftPro.enabled = false;
			left.enabled = true;
			left.text = leftStr;
		}

		if (hString.isSupportByOurFons(rightStr))
		{
			rightPro.enabled = true;
			right.enabled = false;
			rightPro.text = rightStr;
			rightPro.rectTransform.anchoredPosition = new Vector2(leftWidth + 10, 0);
		}
		else
		{
			rightPro.enabled = false;
			right.enabled = true;
			right.text = rightStr;
			right.rectTransform.anchoredPosition = new Vector2(leftWidth + 10, 0);
		}

		leftPro.color = left.color = nameLeft ? nameCol : txtCol;
		rightPro.color = right.color = !nameLeft ? nameCol : txtCol;

		gameObject.SetActive(true);

		Update();

		if (enabled)
		{
			// Always measures the message text, whichever side it is on; the background is 8 wider
			// and sits 5 past the name when the name is on the left, otherwise at 0.
			float rightWidth = textGen.GetPreferredWidth(msg.message, generationSettings);
			
			incomingBackGround.rectTransform.sizeDelta =
				new Vector2(rightWidth + 8, incomingBackGround.rectTransform.sizeDelta.y);

			incomingBackGround.rectTransform.anchoredPosition =
			new Vector2(nameLeft ? leftWidth + 5 : 0, incomingBackGround.rectTransform.anchoredPosition.y);
		}



	}


	float GetIncomingAlpha()
	{
		float inTime = nTime.Ms_thisFrame - msg.timeAdded;

		if (inTime > hightLightNewMessagesTime)
			return 0;

		return 1 - inTime / hightLightNewMessagesTime;
	}
}
