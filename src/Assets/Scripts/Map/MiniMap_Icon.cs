/*
 * Marks an object for display on the minimap and the menu map, and holds the UI images made for
 * it. Active icons with a sprite are kept in the static arr. SetImg receives the created images;
 * the icon then tints them, shows its label and applies opacity. Position and rotation are
 * resolved in priority order: custom transform, the input's current control, the network control,
 * then the object's own transform. Disabling removes the icon from arr and destroys its images, so
 * RestartIcon resets it by running a disable and enable pair.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MiniMap_Icon : MonoBehaviour {

    internal static List<MiniMap_Icon> arr = new List<MiniMap_Icon>();
    public Sprite spriteTexture;
    public string infoText;
    public bool isNeedRotate;
    public InputControl posFromInput;
    public Color color = Color.white;
    /// <summary>
    /// Values above 1 turn on distance culling in checkNeedUse; the default -1 turns it off.
    /// </summary>
    public float DistShow = -1;
    public float iconScale = 1;
    public int order;
    public bool ShowTextOnMap;
    /// <summary>
    /// Percentage from 0 to 100, applied to the minimap tint only when dontUseShadow is set.
    /// </summary>
    public byte opacity = 100;
    public bool dontUseShadow;
    public bool useDistanceOpacity;

    internal byte lastUseOpacity;

    internal Transform customTransfrom;

    internal UnityEngine.UI.Image miniMapImg;
    internal UnityEngine.UI.Image menuImg;
    internal UnityEngine.UI.Image realImgMiniMap;

    public TargetPointer enableDisable;
    internal static List<MiniMap_Icon> GlobalHomesImages = new List<MiniMap_Icon>();
    public enum Type { None, UserPoint, HomeImg }
    public Type type;
    internal static MiniMap_Icon globalUserPoint = null;
    void Awake() {
        // A UserPoint icon becomes the single globalUserPoint, replacing any earlier one, and
        // starts disabled. HomeImg icons are appended to GlobalHomesImages and are not removed
        // here.
        if (type == Type.UserPoint) {
            globalUserPoint = this;
            enabled = false;
        }
        if (type == Type.HomeImg) {
            GlobalHomesImages.Add(this);
        }
    }

    void OnEnable() {
        if (spriteTexture) {
            // OnEnable and Start both add the icon, so AddIfNotExits keeps arr free of duplicates.
            arr.AddIfNotExits(this);
        }

        if (enableDisable) {
            enableDisable.enabled = true;
        }
    }
    void Start() {
        if (spriteTexture) {
            arr.AddIfNotExits(this);
        }
    }
    /// <summary>
    /// Destroys both created image objects and clears the references so they can be built again.
    /// OnDestroy and RestartIcon also call this.
    /// </summary>
    void OnDisable() {
        arr.Remove(this);
        if (miniMapImg) {
            Destroy(miniMapImg.gameObject);
        }
        if (menuImg) {
            Destroy(menuImg.gameObject);
        }

        if (enableDisable) {
            enableDisable.enabled = false;
        }

        miniMapImg = null;
        menuImg = null;
    }
    void OnDestroy() {
        OnDisable();
        posFromInput = null;
        spriteTexture = null;
    }

    internal Vector3 position {
        get {
            if (customTransfrom) {
                return customTransfrom.position;
            }

            // With no custom transform, the input's current control body wins. If there is no
            // control but a network input exists, the networked minimap position is used.
            if (posFromInput) {
                Control posFromInputControl = posFromInput.currentOrParent;
                if (posFromInputControl) {
                    return posFromInputControl.body_pos;
                } else if (posFromInput.netInput) {
                    return posFromInput.netInput.netControl.getPosForMiniMap;
                }
            }
            return transform.position;
        }
    }
    internal Quaternion rotation {
        get {
            if (customTransfrom) {
                return customTransfrom.rotation;
            }
            if (posFromInput) {
                Control posFromInputControl = posFromInput.currentOrParent;
                if (posFromInputControl) {
                    return posFromInputControl.body_rot;
                } else if (posFromInput.netInput) {
                    return posFromInput.netInput.netControl.getRotForMiniMap;
                }
            }
            return transform.rotation;
        }
    }
    /// <summary>
    /// Uses the same priority as position but has no network branch, so a networked-only input
    /// falls back to the icon's own transform.
    /// </summary>
    internal Transform GetTr() {
        if (customTransfrom) {
            return customTransfrom;
        }
        if (posFromInput) {
            Control posFromInputControl = posFromInput.currentOrParent;
            if (posFromInputControl) {
                return posFromInputControl.body.transform;
            }
        }
        return transform;
    }

    internal void RestartIcon() {
        OnDisable();
        OnEnable();
    }

    public Image GetImg(bool isMiniMap) {
        if (!isMiniMap) {
            return menuImg;
        } else {
            return miniMapImg;
        }
    }
    /// <summary>
    /// The minimap branch keeps the real image and tints it. The menu branch tints setRealImg
    /// without storing it, then refreshes the label.
    /// </summary>
    public void SetImg(bool isMiniMap, Image setImg, Image setRealImg) {
        if (isMiniMap) {
            miniMapImg = setImg;
            realImgMiniMap = setRealImg;
            realImgMiniMap.color = color;
        } else {
            menuImg = setImg;
            setRealImg.color = color;
            UpText();
        }
    }

    internal void UpText() {
        // The label is shown only when ShowTextOnMap is set; UpOpacity runs in every case.
        if (ShowTextOnMap && menuImg) {
            UnityEngine.UI.Text t = menuImg.GetComponentInChildren<UnityEngine.UI.Text>(true);
            t.text = infoText;
            t.color = color;
            t.gameObject.SetActive(true);
            menuImg.color = color;
        }

        UpOpacity();
    }

    /// <summary>
    /// The menu map always shows the icon. Example: with DistShow 50, an icon 60 units from camPos
    /// on the minimap loses its image and returns false, so it is rebuilt once back in range.
    /// </summary>
    public bool checkNeedUse(Vector3 camPos, bool now_isMiniMap) {
        if (!now_isMiniMap) {
            return true;
        }
        if (DistShow > 1) {
            if (Vector3.Distance(position, camPos) > DistShow) {
                if (miniMapImg) {
                    Destroy(miniMapImg.gameObject);
                }
                miniMapImg = null;
                realImgMiniMap = null;
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Affects only the minimap image. Example: with dontUseShadow set, opacity 40 and color alpha
    /// 1, the alpha becomes 0.4; otherwise the plain color is reapplied.
    /// </summary>
    public void UpOpacity() {
        if (!miniMapImg) {
            return;
        }
        if (dontUseShadow) {
            Color c = color;
            c.a *= ((float)opacity / 100f);

            if (realImgMiniMap) {
                realImgMiniMap.color = c;
            }
            return;
        } else {
            if (realImgMiniMap) {
                realImgMiniMap.color = color;
            }
        }
    }
}
