/*
 * Counts every GameObject in all loaded scenes, grouped by name, and logs the largest groups.
 * PrintCount walks each root's hierarchy recursively through AddObjects, which fills countByName.
 * The groups are then copied into list, sorted by count in descending order and logged after a
 * summary of player and car controls. In the editor, list stays filled after logging; elsewhere
 * both collections are cleared.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ProfilerGameObjectsCount : MonoBehaviour
{
    private Dictionary<string, Data> countByName = new Dictionary<string, Data>();
    public List<Data> list = new List<Data>();

    [System.Serializable]
    public class Data
    {
        public string name;
        public int count;
        public List<Transform> trs = new List<Transform>();
    }

    Vector2 scrollPosition;
    float curY;
    private void OnInspectorGUI()
    {
        if (GUILayout.Button("Collect data"))
        {
            PrintCount();
        }
    }


    internal void PrintCount()
    {
        countByName.Clear();
        list.Clear();

        foreach (Scene scene in SceneManager.GetAllScenes())
        {
            if (scene.isLoaded)
            {
                foreach (GameObject root in scene.GetRootGameObjects())
                {
                    AddObjects(root.transform);
                }
            }
        }

        foreach (var item in countByName)
        {
            list.Add(item.Value);
        }

        // Sorting with y before x puts the largest groups first.
        list.Sort((x, y) => { return y.count.CompareTo(x.count); });
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append(GetCountPlayersAndCars()).Append("\n\n");
        int all = 0;
        int allOther = 0;
        for (int i = 0; i < list.Count; i++)
        {
            int c = list[i].count;
            all += c;
            // Groups under 10 are summed rather than printed: for counts 12, 5 and 3, one line is
            // printed and the footer reads 8 of 20.
            if (c >= 10)
            {
                stringBuilder.Append(i).Append("  ").Append(c).Append("  ").Append(list[i].name).Append("\n");
            }
            else
                allOther += c;
        }
        stringBuilder.Append("\n another( < 10 by group ) : ").Append(allOther).Append(" of ").Append(all).Append("\n\n");
        Debug.Log(stringBuilder);


        if (!Application.isEditor)
        {
            countByName.Clear();
            list.Clear();
        }
    }

    /// <summary>
    /// Counts the registered controls by concrete type and adds the used and free sizes of the
    /// Human and Car pools; spliteCarHuman separates the two halves.
    /// </summary>
    internal static string GetCountPlayersAndCars(string spliteCarHuman = "\t")
    {
        int pl = 0;
        int car = 0;
        foreach (var item in Control.controls)
        {
            if (item is PlayerControl)
                pl++;
            else if (item is CarControl)
                car++;

        }

        var plArray = ControlArray.byType(ControlArray.Type.Human);
        var carArray = ControlArray.byType(ControlArray.Type.Car);
        return "listPlayers: " + pl + ", Array Used: " + plArray.used_items.Count + ", free: " + plArray.free_items.Count +
            spliteCarHuman + "listCars: " + car + " Array Used: " + carArray.used_items.Count + ", free: " + carArray.free_items.Count;
    }

    void AddObjects(Transform tr)
    {
        string name = tr.name;
        // A ragdoll item on the object itself takes priority. Otherwise a PlayerControl or
        // CarControl on the object or any ancestor folds it into one bucket, so a whole player or
        // car adds many entries under a single name.
        if (tr.GetComponent<PlayerRagDoll_Item>())
        {
            name = "@ Bone";
        }
        else
        if (tr.GetComponentInParent<PlayerControl>())
        {
            name = "# Player";
        }
        else if (tr.GetComponentInParent<CarControl>())
        {
            name = "$ CarItem";
        }

        // Objects with an empty name are not counted, but their children are still visited.
        if (!string.IsNullOrEmpty(name))
        {
            Data data;
            if (countByName.TryGetValue(name, out data))
            {
                data.count++;
                data.trs.Add(tr);
            }
            else
            {
                data = new Data() { name = name, count = 1 };
                data.trs.Add(tr);
                countByName.Add(name, data);
            }
        }

        for (int i = 0; i < tr.childCount; i++)
        {
            AddObjects(tr.GetChild(i));
        }
    }
}
