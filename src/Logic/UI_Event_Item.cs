/*
 * Drives one tile in the event menu grid. SetInfo fills the tile from an EventDataItem or hides it
 * when given null, OnEnable loads its background image and closed state, and Pressed starts the
 * event. Update shows the pressed look, sways the first-press tip, and lowers a press counter once
 * a second, so a closed tile starts only after quick repeated presses.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Event_Item : MonoBehaviour {
  public Localize txt;
  public Localize txt2;
  public Text txt_index;
  public LoadTextureFromResource fon_img_res;
  public Image backGround;
  Color panelColor;
  Color panelColorPress;
  public Transform pressScale;
	float localScale = 1;
  public Text internalEventName;
  public MenuButton we_as_button_full;
  public Image compliteImg;
  public RectTransform nowActive;
  public Color MulColor;
  /// <summary>полежащий награде</summary>
  public Text reward;
  public GameObject closed;
  public Image tipFirstPress;
  int cost_value;
  string file_name;
  EventDataItem park_event_info;
  bool isSelect;
  bool isOwn;
  Image panel;
  public void SetInfo(EventDataItem setInfo, UI_Events setEvents) {
    park_event_info = setInfo;
    gameObject.SetActive(park_event_info);
    if(!setInfo) return;
    txt.text = park_event_info.txt;
    internalEventName.text = setInfo.LevelName;
    park_event_info.rect = GetComponent<RectTransform>();
    txt_index.text = (setInfo.globalIndex + 1).ToString();
    // Base and pressed colours are computed only on the first SetInfo, and later calls keep them.
    // For example, a tint of (0.2, 0.4, 0.6) gives a pressed colour of (0.5, 0.7, 0.9).
    if(!wasSetInfo) {
      wasSetInfo = true;
      Color c = setInfo.backGround * MulColor;
      c.a = MulColor.a;
      backGround.color = panelColorPress =panelColor = c;
      panelColorPress.r += 0.3f;
      panelColorPress.g += 0.3f;
      panelColorPress.b += 0.3f;
    }
    events = setEvents;
    compliteImg.gameObject.SetActive(park_event_info.isComplite);
    nowActive.gameObject.SetActive(park_event_info.isNowActive());
    pressCount = 0;
    reward.text = setInfo.GetReward().ToString();
    tipFirstPress.enabled = false;
    // Unity does not rerun OnEnable on an object that is already active, so it is called directly
    // to refresh the image and closed state.
    if(isActiveAndEnabled) OnEnable();
  }
  UI_Events events;
  void OnEnable() {
    fon_img_res.SetTextureName(park_event_info.GetPathToFonImage());
    if(EventsList.OpenNextMission_OnlyIfPrevComplite) {
      closed.SetActive(park_event_info.isEventClosed());
      tipFirstPress.enabled = (park_event_info.globalIndex == 0 && park_event_info.nextEvent.isEventClosed());
    } else {
      closed.SetActive(false);
    }
  }
  bool wasSetInfo;
  void OnDisable() {
  }
  public void Pressed() {
    pressCount++;
    skip_time = nTime.Ms;
    // When the chapter is not open or the tile shows closed, the counter must reach 3 first.
    // Update lowers it by one each second, so about three quick presses are needed.
    if(!events.nowChapterIsOpen || closed.activeSelf) {
      if(pressCount < 3) {
        return;
      }
    }
    Funnels.SetMisStep(Funnels.StepsMis.st3_Play_Mis0);
    EventsData.me.NeedStartEvent(park_event_info, false);
    if(MenuEsc.me) MenuEsc.me.BackToGame();
  }

  void Update() {
    if(events.nowChapterIsOpen) {
      bool isPress = we_as_button_full.gameObject.activeSelf && we_as_button_full.isNowPressed;
      backGround.color = (isPress ? panelColorPress : panelColor);
      float sc = (isPress ? 0.96f : 1);
      localScale = sc;
      pressScale.localScale = new Vector3(localScale, localScale, 1);
    }

    if(tipFirstPress.enabled) {
      // Sways the tip around x = 1.2 by up to 40 units, and at 0.006 rad per ms one cycle takes
      // about 1047 ms.
      float posX = 1.2f + Mathf.Sin(nTime.Ms * 0.006f) * 40;
      tipFirstPress.rectTransform.anchoredPosition = new Vector2(posX, 0);
      transform.SetSiblingIndex(20);
    }
    if(nTime.Ms - skip_time < 1000) return;
    skip_time = nTime.Ms;
    pressCount--;
    if(pressCount < 0) {
      pressCount = 0;
    }
  }
  float skip_time;
  int pressCount;
}
