/*
 * Builds and runs the chapter menu for events. InitEvents runs from Awake and again on every
 * Update until the EventsData singleton exists, loading its prefab for the current game type while
 * a loading spinner turns. Once the data exists, it clones a hidden template into a 4×3 grid,
 * splits the events into chapters of twelve, restores the saved chapter index, and has UpCurGroup
 * fill the grid from the selected chapter and show whether that chapter is locked. NextGroup and
 * PrevGroup cycle through the chapters and save the index only for open chapters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_Events : MenuSetTopGroup {
  public Sprite img_race_sprint;
  public Sprite img_race_circle;
  public Sprite img_race_fire;
  public Sprite img_race_time;
  public Sprite img_mission_boris;
  public Image chapterClosed;
  public Localize chapterClosedTxt;
  public RectTransform loading;

  UI_Event_Item baseItem;
  int selectGroupIdx;
  bool wasEventInited;
  int groupCount;

  /// <summary>чтобы мы могли видеть содержимое, но не могли кликать</summary>
  internal bool nowChapterIsOpen;

  void Awake() {
    menuCircle = GetComponentInChildren<MenuCircleCount>();
    baseItem = GetComponentInChildren<UI_Event_Item>();
    baseItem.gameObject.SetActive(false);
    if(top_panel) {
      top_panel.SetGropuTxt(this, true);
    }
    loading.transform.parent.gameObject.SetActive(true);
    InitEvents();
    Funnels.SetMisStep(Funnels.StepsMis.st2_enter_Menu);
  }

  void Update() {
    InitEvents();
    loading.localRotation = Quaternion.Euler(0, 0, nTime.Ms * 0.6f);
  }

  void OnEnable() {
    if(!wasEventInited)
      return;
    UpCurGroup();
  }

  void InitEvents() {
    if(wasEventInited) return;
    if(!EventsData.me) {
      GameObject go = null;
      switch (GameType.curType) {
        case GameType.Type.MadOut2_BCO:
          go = Resources.Load<GameObject>("Missions_BCO/EventsData");
          break;
        case GameType.Type.MadOut_CarParking:
          go = Resources.Load<GameObject>("Missions_CarParking/EventsData");
          break;
        case GameType.Type.Unknow:
          break;
        default:
          throw new System.ArgumentOutOfRangeException();
      }
      if(go) {
        Instantiate(go);
      }
      // Returns even after instantiating, so the grid is built on a later call once EventsData.me
      // is set.
      return;
    }
    wasEventInited = true;
    loading.transform.parent.gameObject.SetActive(false);

    // The order matters: CreateChapters sizes each chapter by itemsGrid.Count, and LoadSaveIndex
    // checks against chapters.Count, so the grid and the chapters must exist before them.
    CreateItemsGrid();
    CreateChapters();
    LoadSaveIndex();
    UpCurGroup();
  }

  void CreateChapters() {
    var evs = EventsData.me;
    int counter = 0;
    groupCount = 1;
    chapters.Add(new ChapterItem() { areOpen = true });
    ChapterItem nowChapter = chapters[0];

    for (int i = 0; i < evs.eventsInfo.Count; i++) {
      var item = evs.eventsInfo[i];
      item.groupIndex = groupCount-1;
      item.globalIndex = i;
      chapters[item.groupIndex].eventItems.Add(item);

      counter++;
      if(counter == itemsGrid.Count) {
        // A new chapter starts only when another event follows, so 24 events give exactly two
        // chapters and 25 give three.
        if (i + 1 < evs.eventsInfo.Count) {
          counter = 0;
          groupCount++;
          nowChapter = chapters.AddRet(new ChapterItem {
            previosChapter = nowChapter
          });
        }
      }
    }

    menuCircle.SetCount(chapters.Count);
  }

  void CreateItemsGrid() {
    int cols = 4, rows = 3;
    RectTransform rt = GetComponent<RectTransform>();
    //2)add childs
    var size = rt.sizeDelta;
    var posX = 0f;
    var posY = 0f;
    var begX = posX;
    var col = 0;
    var item_rt = baseItem.GetComponent<RectTransform>();

    var countChildInList = cols * rows;
    var itemSize = item_rt.sizeDelta;
    // Spreads the spare width over the three gaps: the step is item width plus (panel width − 4 ×
    // item width) / 3. Example: a 1000-wide panel with 200-wide items gives a step of about 266.7,
    // so the last column ends at 1000.
    itemSize.x = itemSize.x + (size.x - cols * itemSize.x) / (cols - 1);
    itemSize.y = itemSize.y + (size.y - rows * itemSize.y) / (rows - 1);
    for (int i = 0; i < countChildInList; i++) {

      UI_Event_Item newItem = Instantiate(baseItem, baseItem.transform.parent);
      newItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(posX, posY);
      posX += itemSize.x;
      col++;
      if(col == cols) {
        col = 0;
        posX = begX;
        posY -= itemSize.y;
      }

      itemsGrid.Add(newItem);
    }

  }
  const string saveIndexPrefix = "select_chapter_idx";

  void LoadSaveIndex() {
    if(PlayerPrefs.HasKey(saveIndexPrefix)) {
      selectGroupIdx = PlayerPrefs.GetInt(saveIndexPrefix);
      // A saved index outside 0..chapters.Count-1 falls back to chapter 0.
      if(selectGroupIdx < 0 || selectGroupIdx >= chapters.Count)
        selectGroupIdx = 0;
    }
  }

  void UpCurGroup() {
    // This flag makes nested calls return at once while an update is running.
    if(nowUpCurGroub_FixRecursizeBag) return;
    nowUpCurGroub_FixRecursizeBag = true;

    if(!EventsData.me)    
      return;

    menuCircle.SetSelect(selectGroupIdx);
    ChapterItem chapter = chapters[selectGroupIdx];
    chapter.UpIsOpen();
    for (int i = 0; i < itemsGrid.Count; i++) {      
      // Slots past the chapter's event count receive null, which hides them.
      itemsGrid[i].SetInfo(i < chapter.eventItems.Count? chapter.eventItems[i]:null, this);
    }
    if(top_panel) {
      top_panel.SetGropuTxt(this, true);
    }

    nowChapterIsOpen = chapter.areOpen;
    // With this setting every chapter counts as open, and each tile shows its own closed state
    // instead.
    if(EventsList.OpenNextMission_OnlyIfPrevComplite)
      nowChapterIsOpen = true;
    chapterClosed.gameObject.SetActive(!nowChapterIsOpen);
    string txt = "#[Chapter] " + (selectGroupIdx + 1) +" #[Closed]";
    if(chapter.previosComplite > 0) {
      txt += ", #[Complite] " + chapter.previosComplite + "/6 #[Events]";
    }
    chapterClosedTxt.text = txt;
    nowUpCurGroub_FixRecursizeBag = false;
  }

  #region ITown override

  public void NextGroup() {
    if(!wasEventInited) return;
    selectGroupIdx++;
    // Wraps from the last chapter to the first, and groupCount equals chapters.Count after
    // CreateChapters.
    if(selectGroupIdx >= groupCount)
      selectGroupIdx = 0;
    if(chapters[selectGroupIdx].areOpen)
      PlayerPrefs.SetInt(saveIndexPrefix, selectGroupIdx);
    UpCurGroup();
  }
  public void PrevGroup() {
    if(!wasEventInited) return;
    selectGroupIdx--;
    if(selectGroupIdx < 0)
      selectGroupIdx = groupCount-1;    
    if(chapters[selectGroupIdx].areOpen)
      PlayerPrefs.SetInt(saveIndexPrefix, selectGroupIdx);
    UpCurGroup();
  }

  public void SetVisible(bool b) {
    gameObject.SetActive(b);
  }

  internal override string GetText() {
    return LocalizationManager.me.KeyToString(set_text) + ": " + (1 + selectGroupIdx) + "/" + chapters.Count;
  }
  #endregion

  List<ChapterItem> chapters = new List<ChapterItem>();
  MenuCircleCount menuCircle;
  class ChapterItem {
    public ChapterItem previosChapter;
    public bool areOpen;
    public int previosComplite;
    public List<EventDataItem> eventItems = new List<EventDataItem>();
    public void UpIsOpen() {
      if(previosChapter == null) {
        areOpen = true;
        return;
      }
      previosComplite = 0;
      for (int i = 0; i < previosChapter.eventItems.Count; i++) {
        previosComplite += previosChapter.eventItems[i].isComplite ? 1 : 0;
      }
      // The first chapter is always open. Any other chapter opens once at least six events of the
      // previous chapter are complete, and previosComplite keeps that count for the locked-chapter
      // text.
      areOpen = (previosComplite >= 6);
    }
  }
  List<UI_Event_Item> itemsGrid = new List<UI_Event_Item>();
  bool nowUpCurGroub_FixRecursizeBag;
}
