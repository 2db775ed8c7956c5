/*
 * Turns child prefab instances into stored link data while the object is disabled in the editor,
 * and recreates them when it is enabled again. OnDisable, outside play mode, records each child
 * that has an asset GUID: its source prefab, local transform and sibling index. It can also write
 * a link resource, then it destroys those children. OnEnable instantiates every recorded Item back
 * under this transform and empties the list. SaveToXml writes the recorded items, while
 * LoadFromXml resolves GUIDs through RaceSettings and instantiates them at once without keeping
 * them in items.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

[ExecuteInEditMode]
public class PrefabLinks : MonoBehaviour
{
    [System.Serializable]
    public class Item
    {
        public string from_guid;
        public GameObject from_go;
        public Vector3 pos;
        public Vector3 rot;
        public Vector3 scale;
        public int index;
        /// <summary>
        /// The child to destroy after capture; internal, so it is not serialized.
        /// </summary>
        internal GameObject remove;

        /// <summary>
        /// Does nothing without a source prefab. The parent is set before the local position,
        /// rotation and scale so they apply relative to this object, and the sibling index restores
        /// the recorded child order.
        /// </summary>
        internal void CreateIfNeed(PrefabLinks prefabLinks)
        {
            if (from_go)
            {
                var child = mPrefabUtility.InstantiatePrefab(from_go);
                child.transform.SetParent(prefabLinks.transform);
                child.transform.localPosition = pos;
                child.transform.localRotation = Quaternion.Euler(rot);
                child.transform.localScale = scale;
                child.transform.SetSiblingIndex(index);
                child.gameObject.SetActive(true);
            }
        }

        public void SaveObjToResource(ref bool haveChanges, string pathToSaveLinkPrefabs)
        {
            if (!from_go || string.IsNullOrEmpty(from_guid)) return;
            if (LinkResource.SaveLinkResource(pathToSaveLinkPrefabs + from_guid + ".prefab", from_guid, from_go))
                haveChanges = true;
        }
    }


    public List<Item> items = new List<Item>();

    void OnEnable()
    {
        for (int i = 0; i < items.Count; i++)
        {
            items[i].CreateIfNeed(this);
        }
        // Items are consumed once recreated, so the list holds entries only while the children
        // exist as data rather than as instances.
        items.Clear();
    }

    void OnDisable()
    {
        items.Clear();
        // In play mode the children stay as they are; capture and destruction happen only in the
        // editor.
        if (Application.isPlaying) return;

        var haveChanges = false;
        var len = transform.childCount;
        // Link resources are written only when the parent carries an EventsList component.
        var isUnderResources = transform.parent && transform.parent.GetComponent<EventsList>();

        for (int i = 0; i < len; i++)
        {
            var ch = transform.GetChild(i);
            var childGUID = hAssetDatabase.GetObjectGUID(ch.gameObject);
            if (!string.IsNullOrEmpty(childGUID))
            {
                // Add new item
                var item = new Item();
                item.from_guid = childGUID;
                item.from_go = hAssetDatabase.LoadAssetByGUID<GameObject>(childGUID);
                item.pos = ch.localPosition;
                item.rot = ch.localRotation.eulerAngles;
                item.scale = ch.localScale;
                item.index = ch.GetSiblingIndex();
                item.remove = ch.gameObject;
                items.Add(item);

                if(isUnderResources)
                    item.SaveObjToResource(ref haveChanges, "Assets/Resources/RaceObjects/");
            }
        }

        // Children are destroyed after the capture loop, since destroying them inside it would
        // shift the indices GetChild walks.
        foreach (var item in items)
        {
            DestroyImmediate(item.remove);
            item.remove = null;
        }

        // Marks the component dirty so the captured items list is saved with the scene or prefab.
        mEditorUtility.SetDirty(this);
    }

    internal void SaveToXml(XmlElement xmlPrefabLiks)
    {
        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            // Entries whose prefab reference is missing are skipped.
            if (item.from_go)
            {
                var xmlIt = xmlPrefabLiks.Add("It");
                xmlIt.SetString("guid", item.from_guid);
                xmlIt.SetVec3("p", item.pos);
                xmlIt.SetVec3("r", item.rot);
                xmlIt.SetVec3("s", item.scale);
                xmlIt.SetInt("idx", item.index);
            }
        }
    }

    internal void LoadFromXml(XmlElement xmlData)
    {
        try
        {
            items.Clear();
            if (xmlData == null) return;
            // Each child node is cast to XmlElement, and a failed cast or any other exception ends
            // the load and is logged with the XML. A missing scale defaults to Vector3.one and a
            // missing idx to 0. An unknown GUID is logged and skipped.
            for (var it = (XmlElement)xmlData.FirstChild; it != null; it = (XmlElement)it.NextSibling)
            {
                var guid = it.GetString("guid", "");
                var from_go = RaceSettings.me.GetRaceObjByGUID(guid);
                if (!from_go)
                {
                    Debug.LogError("Fail to find ObjByGUID: " + guid, gameObject);
                    continue;
                }

                new Item
                {
                    from_guid = guid,
                    pos = it.GetVec3("p"),
                    rot = it.GetVec3("r"),
                    scale = it.GetVec3("s", Vector3.one),
                    index = it.GetInt("idx", 0),
                    from_go = from_go
                }.CreateIfNeed(this);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Fail to load PrefabLiks, from xml: " + xmlData.OuterXml + " err: " + e);
        }
    }
}
