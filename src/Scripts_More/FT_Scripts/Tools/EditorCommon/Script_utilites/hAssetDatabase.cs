/*
 * Stands in for editor asset lookups: each GUID and path method throws an Exception naming the
 * call, except that GetObjectGUID first returns an empty string for a null or destroyed object.
 * LoadMeshByGUID and GetObjectPath are built on these calls, so their results come from what
 * LoadAssetByGUID, GetObjectGUID and GUIDToAssetPath do.
 */
using System;
using UnityEngine;

public static class hAssetDatabase
{
    public static string GUIDToAssetPath(string guid)
    {
        throw new Exception("Access to hAssetDataBase.GUIDToAssetPath can be only from Editor");
    }

    public static T LoadAssetAtPath<T>(string path) where T : UnityEngine.Object
    {
        throw new Exception("Access to hAssetDataBase.LoadAssetAtPath can be only from Editor");
    }

    public static T LoadAssetByGUID<T>(string guid) where T : UnityEngine.Object
    {
        throw new Exception("Access to hAssetDataBase.LoadAssetByGUID can be only from Editor");
    }

    public static string AssetPathToGUID(string path)
    {
        throw new Exception("Access to hAssetDataBase.AssetPathToGUID can be only from Editor");
    }

    public static string GetObjectGUID(UnityEngine.Object objRef)
    {
        // Unity's bool check is false for both null and destroyed objects, so those get "" instead
        // of the exception.
        if (!objRef)
            return "";
        throw new Exception("Access to hAssetDataBase.GetObjectGUID can be only from Editor");
    }

    /// <summary>
    /// Возвращает меш в префабе (корневом GameObject расположенным в Assets)
    /// </summary>
    /// <param name="guid">GUID префаба</param>
    /// <param name="mesh_name">Имя меша в иерархии префаба. Для перебора используется transform.Find поэтому кроме прямого указания иерархии возможно указание только имени меша "Mush_1", который найдется в любом месте иерархии</param>
    public static Mesh LoadMeshByGUID(string guid, string mesh_name)
    {
        GameObject rootObj = LoadAssetByGUID<GameObject>(guid);
        if (!rootObj)
            return null;

        // Climbing to the topmost object first makes the search cover the whole hierarchy, not
        // just the loaded object's subtree.
        rootObj = GetTopParent(rootObj);

        Transform findedTransform = FindChildRecurcive(rootObj.transform, mesh_name);
        if (!findedTransform)
            return null;

        // A MeshFilter wins over a SkinnedMeshRenderer on the same transform; sharedMesh gives the
        // asset mesh without creating an instance.
        MeshFilter mf = findedTransform.GetComponent<MeshFilter>();
        if (mf)
            return mf.sharedMesh;

        SkinnedMeshRenderer smr = findedTransform.GetComponent<SkinnedMeshRenderer>();
        if (!smr)
            return null;

        return smr.sharedMesh;
    }


    /// <summary>
    /// рекурсивно ищет трансформ, в том числе и себя.
    /// </summary>
    static Transform FindChildRecurcive(Transform transform, string meshName)
    {
        // Checks its own name, then transform.Find, which also takes a slash path such as
        // "Body/Mush_1", then walks the children depth-first in index order. When names repeat,
        // the first match is returned.
        if (transform.name == meshName)
            return transform;
        Transform child = transform.Find(meshName);//ищет только среди прямых детей
        if (child)
            return child;
        for (int i = 0; i < transform.childCount; i++)
        {
            child = FindChildRecurcive(transform.GetChild(i), meshName);
            if (child)
                return child;
        }
        return null;
    }

    static GameObject GetTopParent(GameObject go)
    {
        // Recurses upward until a transform without a parent is found; an object with no parent
        // returns itself.
        Transform parent = go.transform.parent;
        if (parent)
            return GetTopParent(parent.gameObject);
        return go;
    }

    public static string GetObjectPath(UnityEngine.Object val)
    {
        string guid = hAssetDatabase.GetObjectGUID(val);
        // An empty GUID skips the path lookup, so a null object yields "".
        if (!string.IsNullOrEmpty(guid))
        {
            return hAssetDatabase.GUIDToAssetPath(guid);
        }
        return "";
    }
}
