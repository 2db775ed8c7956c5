/*
 * Drives one player's floating label on screen: nickname, health bar, watch-ad icon, chat bubble
 * with distance and race position. SetControl must run once before anything else, because it
 * caches the RectTransforms, base sizes and colours that the per-frame UpControlData uses. Each
 * frame UpControlData places the label and then fades it, shows or hides the health bar and ad
 * icon, and expires chat by the player's distance. Most setters compare against a cached last
 * value so UI components are only written when something changes.
 */
using UnityEngine;
using System;

using UnityEngine.UI;
using TMPro;



public class NetPlayerUI : MonoBehaviour
{
    [SerializeField] Text nikName;
    [SerializeField] TMPro.TextMeshProUGUI nikNamePro;

    public Image liveRoot;
    public Image liveValue;
    public Image watchAd;
    public Image farIcon;
    public Image chat_message_root;
    public Text chat_message_txt;
    [SerializeField] TextMeshProUGUI chat_message_txt_pro;
    [SerializeField] TextMeshProUGUI chat_message_dist_pro;

    public Text posInRace;
    [SerializeField] Canvas canvas;

    NetInputControl input; 

    /// <summary>
    /// Starts true so the SetActive(false) call in SetControl takes effect.
    /// </summary>
    bool nowActive = true;
    
    GameObject posInRaceGO;
    RectTransform rectTr;
    RectTransform liveRect;
    Vector2 liveSizeBase;
    GameObject watchAdsGo;
    Color liveRootColor;
    float showChatTxtTime;
    TextGenerator textGen;
    TextGenerationSettings generationSettings;
    /// <summary>
    /// Both values are public statics, so they are shared by every label.
    /// </summary>
    public static float maxDist2Cam = 300f;
    public static float maxTimeShowMsg = 8000f;

    /// <summary>
    /// The position is written before SetActive(true) because hiding a label parks it off-screen
    /// and SetActive itself never restores a position.
    /// </summary>
    internal void UpControlData(float x, float y, float live, bool viewAds, float dist_for_player, bool isAlive, bool isForceShow)
    {
        rectTr.anchoredPosition = new Vector2(x, y);

        SetActive(true);
        UpChatTxt(dist_for_player);

        UpOpacity(dist_for_player, isForceShow);

        UpLiveRootVisible(dist_for_player, isAlive, live);

        // The watch-ad icon shows only within 50 units of the player and when viewAds is set.
        var visibleViewads = viewAds && dist_for_player < 50f;
        if(watchAdsGo.activeSelf != visibleViewads)
        {
            watchAdsGo.SetActive(visibleViewads);
        }
    }



    internal void SetControl(NetInputControl netInputControl)
    {
        input = netInputControl;

        // hString.isSupportByOurFons decides whether the TextMeshPro field can render this name;
        // otherwise the legacy Text field is used, and only the chosen one is enabled.
        useTextMeshProNikName = hString.isSupportByOurFons(netInputControl.nikName);
        if(useTextMeshProNikName)
        {
            nikNamePro.text = netInputControl.nikName;
        }
        else
        {
            nikName.text = netInputControl.nikName;
        }

        nikName.enabled = !useTextMeshProNikName;
        nikNamePro.enabled = useTextMeshProNikName;

        rectTr = GetComponent<RectTransform>();
        liveRect = liveValue.rectTransform;
        liveSizeBase = liveRoot.rectTransform.sizeDelta; 
        watchAdsGo = watchAd.gameObject;
        liveRootColor = liveRoot.color;

        posInRaceGO = posInRace.transform.parent.gameObject;
        chat_message_root.gameObject.SetActive(false);

        gameObject.SetActive(true);
        posInRaceGO.SetActive(false);

        SetActive(false);
        
        SetChatTxt(string.Empty);
    }    

    /// <summary>
    /// Within 50 units the bar is shown and sized to live times its base width, e.g. live 0.5 gives
    /// half width. A player who is not alive gets a red tint instead of the stored base colour.
    /// </summary>
    private void UpLiveRootVisible(float distForPlayer, bool isAlive, float live) 
    {
        bool visible = distForPlayer < 50f;
        if(liveRootEnabled != visible)
        {
            liveRootEnabled = visible;
            liveRoot.enabled = liveValue.enabled = visible;
        }        

        if(visible)
        {
            if(lastLiveValue != live)
            {
                lastLiveValue = live;
                liveRect.sizeDelta = new Vector2(liveSizeBase.x * live, liveSizeBase.y);    
            }

            if(lastIsAlive != isAlive)
            {
                lastIsAlive = isAlive;
                liveRoot.color = isAlive ? liveRootColor : new Color(0.8f, 0f, 0f, 0.8f);                
            }
        }
    }

    /// <summary>
    /// Clears a chat message older than maxTimeShowMsg in nTime.GameThisFrame units. The distance
    /// label is rewritten only when the whole-number distance changes and at least 1000 units have
    /// passed since its last rewrite.
    /// </summary>
    void UpChatTxt(float distForPlayer)
    {        
        if(showChatTxtTime > 0.0f)
        {
            if(nTime.GameThisFrame - showChatTxtTime > maxTimeShowMsg)
            {
                SetChatTxt(string.Empty);                
            }
            else if(last_set_dist != (int)distForPlayer)
            {
                if(nTime.GameThisFrame - lastTimeChangeDistTxt > 1000.0f)
                {
                    last_set_dist = (int)distForPlayer;
                    lastTimeChangeDistTxt = nTime.GameThisFrame;

                    chat_message_dist_pro.text = last_set_dist + "m";
                }
                
            }
        }
    }

    int last_set_dist = 0;
    int lastSetPosInRace = 0;

    bool useTextMeshProNikName;
    Color useColor;
    /// <summary>
    /// Alpha fades linearly from 1 at 200 units to 0 at 300, e.g. 250 gives 0.5. It is forced to 1
    /// when isVisibleChatMessage is set, and is applied only when it moves by more than 0.05.
    /// </summary>
    void UpOpacity(float distForPlayer, bool isVisibleChatMessage)
    {
        var needAlpha = 1.0f - Mathf.Clamp01((distForPlayer - 200.0f) / 100.0f);

        if(isVisibleChatMessage) { needAlpha = 1f; }

        if(Math.Abs(lastUseOpacity - needAlpha) > 0.05f)
        {
            lastUseOpacity = needAlpha;

            var colorNikName = useColor;
            colorNikName.a = lastUseOpacity;
            if(useTextMeshProNikName)
            {
                nikNamePro.color = colorNikName;
            }
            else
            {
                nikName.color = colorNikName;
            }
        }
    }

    bool liveRootEnabled = true;
    /// <summary>
    /// -1 forces the first comparison to count as a change.
    /// </summary>
    float lastLiveValue = -1f;
    float lastUseOpacity = -1f;
    float lastTimeChangeDistTxt;
    bool lastIsAlive;

    public void SetColor(Color use)
    {
        useColor = use;
        var colorNikName = useColor;
        colorNikName.a = lastUseOpacity;
        nikName.color = colorNikName;
        nikNamePro.color = colorNikName;
    }

    /// <summary>
    /// Shows txt in whichever text component hString.isSupportByOurFons allows and records when it
    /// was set. An empty txt gives time 0, which hides the bubble and clears the owner's
    /// isShowChatText flag. The bubble width is then 30 plus 0.4 of the text's preferred width,
    /// e.g. 200 gives 110.
    /// </summary>
    internal void SetChatTxt(string txt)
    {
        chat_message_root.gameObject.SetActive(nowActive);

        chat_message_txt_pro.enabled = hString.isSupportByOurFons(txt);
        chat_message_txt.enabled = !chat_message_txt_pro.enabled;

        if(chat_message_txt_pro.enabled)
        {
            chat_message_txt_pro.text = txt; 
        }
        else
        {
            chat_message_txt.text = txt;
        }

        showChatTxtTime = string.IsNullOrEmpty(txt) ? 0f : nTime.GameThisFrame;
        input.ui.isShowChatText = showChatTxtTime > 1f;

        chat_message_root.gameObject.SetActive(showChatTxtTime > 1f);

        // Generation settings come from the legacy Text component and are built once, then reused
        // for every later message.
        if(textGen == null)
        {
            textGen = new TextGenerator();
            generationSettings = chat_message_txt.GetGenerationSettings(chat_message_txt.rectTransform.rect.size);
        }
        
        var rtSize = chat_message_root.rectTransform.sizeDelta;
        rtSize.x = 30f + textGen.GetPreferredWidth(txt, generationSettings) * 0.4f;
        chat_message_root.rectTransform.sizeDelta = rtSize;
    }

    /// <summary>
    /// -1 hides the position badge; other values are shown 1-based, so 0 reads "1".
    /// </summary>
    internal void SetPosInRace(int setPos)
    {
        posInRaceGO.SetActive(setPos != -1);

        if(lastSetPosInRace != setPos)
        {
            lastSetPosInRace = setPos;
            posInRace.text = (setPos + 1).ToString();
        }
    }

    /// <summary>
    /// Hiding moves the label far off-screen instead of deactivating its GameObject.
    /// </summary>
    internal void SetActive(bool set)
    {
        if(set == nowActive) { return; }

        nowActive = set;
        if(!set)
        {
            rectTr.anchoredPosition = new Vector2(-99999f, 99999f);
        }
    }
}
