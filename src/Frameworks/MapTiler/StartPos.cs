/*
 * Stores player spawn poses as pairs of position and Euler rotation. In the editor outside play
 * mode, OnEnable turns each item into a child object with a StartPos component so it can be moved
 * in the scene. OnDisable reads those children back into items and deletes them, so the data lives
 * in only one form at a time. In play mode both do nothing and items is read directly.
 */
using System;
using UnityEngine;

public class StartPos : MonoBehaviour
{

}

/// <summary> последователность респауна игроков </summary>
[ExecuteInEditMode]
public class StartPoses : MonoBehaviour
{
    [Serializable]
    public struct Item
    {
        public Vector3 pos;
        public Vector3 rot;
    }

    public Item[] items;

    void OnEnable()
    {
        if (Application.isPlaying) return;

        if (items == null || items.Length == 0) return;

        for (int i = 0; i < items.Length; i++)
        {
            Item item = items[i];
            var posGameObject = new GameObject("StartPos (" + (i + 1) + ")");
            posGameObject.transform.SetParent(transform);
            posGameObject.transform.position = item.pos;
            posGameObject.transform.rotation = Quaternion.Euler(item.rot);
            posGameObject.AddComponent<StartPos>();
        }
        // Cleared so the children are the only copy while editing.
        items = new Item[0];


        mEditorUtility.SetDirty(this);
    }
    void OnDisable()
    {
        if (Application.isPlaying) return;

        var poses = GetComponentsInChildren<StartPos>(true);

        items = new Item[poses.Length];
        for (int i = 0; i < items.Length; i++)
        {
            items[i].pos = poses[i].transform.position;
            items[i].rot = poses[i].transform.rotation.eulerAngles;
            DestroyImmediate(poses[i].gameObject);
        }
        mEditorUtility.SetDirty(this);
    }

    internal void SetTrPos(int indxex, Transform tr)
    {
        // An index out of range leaves the transform unchanged.
        if (indxex < 0 || indxex >= items.Length) return;

        tr.SetPositionAndRotation(items[indxex].pos, Quaternion.Euler(items[indxex].rot));
    }

    internal Item GetRandomPosRot()
    {
        // With no items, the object's own transform serves as the pose, or in the editor its first
        // StartPos child.
        if (items.Length == 0)
        {
            Transform tr = transform;
            if (Application.isEditor)
            {
                var poses = GetComponentInChildren<StartPos>();
                tr = poses ? poses.transform : tr;
            }
            return new Item() { pos = tr.position, rot = tr.rotation.eulerAngles };
        }

        int random = mRandom.Range(0, items.Length);
        if (random >= 0 && random < items.Length) return items[random];
        return items[0];
    }
}
