/*
 * Vinyl editing overlay driven each frame by garage.editItem. It places a preview box at the
 * item's position, rotation and size relative to the car's view transform. It shows the tools that
 * apply to the item and toggles edit buttons by whether an item exists and where it sits in the
 * layer list. Awake links each tool back to this object. OnEnable moves modify_tool under the main
 * UI root and detaches previewBox to the scene root; OnDisable hides both.
 */
using UnityEngine;
using UnityEngine.UI;

public class Paint2Texture : MonoBehaviour
{
    public RectTransform modify_tool;
    public Transform previewBox;
    private CarGarageUI garage;
    internal Paint2Texture_Tool[] tools;
    public MenuButton img;
    public MenuButton color;
    public MenuButton addNew;
    public MenuButton align;
    public MenuButton selectNext;
    public MenuButton selectPrev;
    public MenuButton layerUp;
    public MenuButton layerDown;
    public MenuButton copy;
    public MenuButton delete;
    public MeshRenderer boxPreview;
    private const string boxPreviewOpacity = "_Opacity";
    internal float lastTimeModifBox;
    private CarPaintItems.Item lastEditItem;
    void Awake()
    {
        garage = GetComponentInParent<CarGarageUI>();
        tools = GetComponentsInChildren<Paint2Texture_Tool>();
        for (int i = 0; i < tools.Length; i++)
        {
            tools[i].paint2texture = this;
        }
    }

    private void OnEnable()
    {
        modify_tool.transform.SetParent(GameUI.me.rectUI);
        modify_tool.anchoredPosition = Vector2.zero;
        modify_tool.transform.localScale = Vector3.one;
        modify_tool.gameObject.SetActive(true);
        previewBox.transform.SetParent(null);
    }

    void OnDisable()
    {
        modify_tool.gameObject.SetActive(false);
        previewBox.gameObject.SetActive(false);
        lastEditItem = null;
    }

    void Update()
    {
        CarPaintItems.Item item = garage.editItem;
        if (lastEditItem != item)
        {
            lastEditItem = item;
            // Restarting the timestamp when the edited item changes restarts the box's opacity
            // value from zero.
            lastTimeModifBox = nTime.Ms;
        }
        previewBox.gameObject.SetActive(item != null && item.spriteInfo != null && item.spriteInfo.type!=CarPaintSprites.TypeVinil.FillCollor);
        for (int i = 0; i < tools.Length; i++)
            tools[i].gameObject.SetActive(!CarGarageUI.isNowAlignVinil() && item != null);
        UpButtons(item != null);
        if (item == null)
            return;
        Transform submesh = garage.car.tr_view.transform;
        // item.pos is a local offset rotated into world space by the view's rotation. size_x and
        // size_y are doubled for the box scale, and depth is used as given.
        Vector3 pos = submesh.position + submesh.rotation * item.pos;
        previewBox.position = pos;
        previewBox.rotation = submesh.rotation * item.getQuat;
        previewBox.localScale = new Vector3(item.size_x * 2, item.size_y * 2, item.depth);

        for (int i = 0; i < tools.Length; i++)
        {
            Paint2Texture_Tool f = tools[i];
            // A tool stays active only if the loop above enabled it and it reports being visible
            // for this box and item.
            f.gameObject.SetActive(f.gameObject.activeSelf && f.isMustBeVisible(previewBox.transform, item));
            if (f.gameObject.activeSelf)
                f.UpPos(garage.car.tr_view, previewBox, item);
        }
        // The opacity input is the milliseconds elapsed since the edited item last changed.
        boxPreview.material.SetFloat(boxPreviewOpacity, nTime.Ms - lastTimeModifBox);
    }

    void UpButtons(bool isExist)
    {
        img.gameObject.SetActive(isExist);
        color.gameObject.SetActive(isExist);
        align.gameObject.SetActive(isExist && garage.editItem != null && garage.editItem.spriteInfo != null && garage.editItem.spriteInfo.type != CarPaintSprites.TypeVinil.FillCollor);
        copy.gameObject.SetActive(isExist);
        delete.gameObject.SetActive(isExist);
        var item = garage.editItem;
        // Layer buttons depend on the index: with 3 layers, index 0 hides layerDown and
        // selectNext, and index 2 hides layerUp and selectPrev.
        int idx = garage.carPaint.items.IndexOf(item);
        int len = garage.carPaint.items.Count;
        layerDown.gameObject.SetActive(isExist && idx > 0);
        layerUp.gameObject.SetActive(isExist && idx + 1 < len);
        selectNext.gameObject.SetActive(isExist && idx > 0);
        selectPrev.gameObject.SetActive(isExist && idx + 1 < len);
    }
}
