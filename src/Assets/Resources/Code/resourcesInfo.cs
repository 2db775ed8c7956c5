/*
 * Debug overlay showing loaded textures as thumbnails with their runtime memory, largest first,
 * under a total in megabytes and a count. Every 2.5 seconds Update rescans textures and refreshes
 * or creates one TexUI for each by cloning the disabled textureData template, then sorts and lays
 * them out. Every frame it previews the thumbnail under the mouse, and the static isVisible
 * toggles the object through the instance me.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class hResourcesInfo : MonoBehaviour {
  private static bool _isVisible;
  public static bool isVisible {
    get { return _isVisible; }
    set {
      _isVisible = value;
      if (me) me.gameObject.SetActive( _isVisible );
    }
  }
  
  internal static hResourcesInfo me;

  public Canvas canvas;
  public Text textures;
  public RawImage textureData;
  public RawImage preview;

  void Awake() {
    me = this;

    var mat = textureData.material;
    hVR.ApplyNoZTestMat( transform );
    textureData.material = preview.material = mat;
    preview.gameObject.SetActive(false);
    textureData.enabled = false;

    gameObject.SetActive( isVisible );
  }

  List<TexUI> textureArr = new List<TexUI>();

  void OnEnable() { canvas.gameObject.SetActive(true); }
  void OnDisable() { canvas.gameObject.SetActive(false); }

  void Update() {
    hVR.UpToVr( canvas, false );
    
    // lastTimeUp starts at zero, so the first Update always scans.
    if (nTime.Ms - lastTimeUp > 2500 || lastTimeUp < 1) {
      lastTimeUp = nTime.Ms;

      int summ = 0;

      var dontDestroyMask = HideFlags.HideAndDontSave | HideFlags.HideInInspector;
      var dontDestroyMask2 = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontUnloadUnusedAsset;
      
      int cnt = 0;
      // FindObjectsOfTypeAll also returns hidden internal objects; only the three exact hideFlags
      // values are skipped, and any other combination is still counted.
      foreach (var w in Resources.FindObjectsOfTypeAll(typeof (Texture))) {
        if (w.hideFlags == HideFlags.HideAndDontSave)
          continue;
        if (w.hideFlags == dontDestroyMask)
          continue;
        if (w.hideFlags == dontDestroyMask2)
          continue;
        
        cnt++;
        summ += AddTexUI( (Texture) w ).memoryUsed;
      }

      textures.text = $"{(summ / 1000000f).ToString().TrimAfterDot( 1 )} mb C:{cnt}";
      SortArr();
    }
    UpPreview();
  }

  void UpPreview() {
    var pos = Input.mousePosition;
    foreach (var w in textureArr)
      if (nHelp.isMouseIntersect( w.ui.rectTransform, pos )) {
        preview.gameObject.SetActive( true );
        preview.rectTransform.anchoredPosition = w.ui.rectTransform.anchoredPosition;
        preview.texture = w.texture;
        preview.GetComponentInChildren<Text>().text = w.texture.name;
        return;
      }

    preview.gameObject.SetActive( false );
  }

  void SortArr() {
    if (textureArr.isEmpty()) return;

    // Sorts by memory descending, with ties broken by ordinal name, so equal sizes keep a fixed
    // order between scans.
    textureArr.Sort( (a, b) => { return a.memoryUsed != b.memoryUsed 
      ? (a.memoryUsed < b.memoryUsed ? 1 : -1)
        : string.Compare( a.texture.name, b.texture.name, System.StringComparison.Ordinal)
      ; });

 
    var zoneSize = textureData.rectTransform.parent.GetComponent<RectTransform>().sizeDelta;
    var tSize = textureData.rectTransform.sizeDelta;

    const float space = 2;
    var x = 0.0f;
    var y = 0.0f;
    // Lays thumbnails in rows with a 2-unit gap and wraps down once the next one would reach the
    // parent's width: 64-wide tiles in a 300-wide zone sit at x 0, 66, 132 and 198, because 264 +
    // 64 = 328 >= 300.
    foreach (var w in textureArr) {
      w.ui.rectTransform.anchoredPosition = new Vector2( x, y );
      x += tSize.x + space;
      if (x + tSize.x >= zoneSize.x) {
        x = 0;
        y -= tSize.y + space;
      }
    }
  }

  class TexUI {
    public Texture texture;
    public RawImage ui;
    internal int memoryUsed;

    public void UpTexSize() {
      // Relabels only when the size changes; the long result is cast to int, and bytes are divided
      // by 1,000,000 to give decimal megabytes.
      if (Profiler.GetRuntimeMemorySize( texture ) != memoryUsed) {
        memoryUsed = (int) Profiler.GetRuntimeMemorySize( texture );
        ui.GetComponentInChildren<Text>().text = (memoryUsed / 1000000f).ToString().TrimAfterDot( 2 );
      }
    }
  }

  float lastTimeUp;
  TexUI lastMouseOn;

  TexUI AddTexUI(Texture texture) {
    // Reuses an existing entry for the same texture, so rescans don't duplicate thumbnails.
    foreach (var w in textureArr.Where( texUi => texUi.texture == texture )) {
      w.UpTexSize();
      return w;
    }

    var tr = new TexUI {
      texture = texture,
      ui = Instantiate( textureData ) };

    tr.ui.enabled = true;
    tr.ui.transform.SetParent( textureData.transform.parent );

    tr.ui.GetComponent<RawImage>().texture = texture;
    tr.UpTexSize();

    textureArr.Add( tr );
    return tr;
  }
}
