/*
 * Chooses which variant of a car part is shown: the one named by an upgrade string, or a random
 * one weighted by popularity when Fix gets isNowAppear true. Selection goes through SetSelectItem.
 * It activates only the chosen transform, tells each mesh loader whether to activate when loaded,
 * and toggles each variant's material override.
 */
using Newtonsoft.Json;
using System;

using UnityEngine;

public class CarUpgrade: FixIt
{
    [Serializable]
    public class Item
    {
        public int cost;
        public Transform tr;
        [Header("Вероятность что выпадет именно этот предмет")]
        [Range(0, 100)]
        public int popularity = 10;
        [NonSerialized]
        internal MeshLoadFromResources meshLoad;
    }

    public string txt;

    public Item[] items;

    /// <summary>
    /// This is the sum of all popularity weights, computed once in Awake and used as the range for
    /// Fix's draw.
    /// </summary>
    int total_pupularity = 0;

    void Awake()
    {
        foreach (Item item in items)
        {
            if(item.tr)
            {
                item.meshLoad = item.tr.GetComponent<MeshLoadFromResources>();
            }
            total_pupularity += item.popularity;
        }
    }

    public void EnableItemIfExists(string upgrade)
    {
        Item findItem = null;
        foreach (Item item in items)
        {
            // An entry without a transform stands for no upgrade and matches only a null or empty
            // string. No match passes null, which hides every variant.
            if (!item.tr)
            {
                if (!string.IsNullOrEmpty(upgrade))
                    continue;
                findItem = item;
                break;
            }
            if (item.tr.name == upgrade)
            {
                findItem = item;
                break;
            }
        }
        SetSelectItem(findItem); 
    }

    void SetSelectItem(Item it)
    {
        foreach (Item item in items)
        {
            if (item.tr)
            {
                item.tr.gameObject.SetActive(item == it);
                if (item.meshLoad)
                {
                    item.meshLoad.activateWhenLoaded = item == it;
                }
                var upgradeMaterial = item.tr.GetComponent<CarUpgradeMaterial>();
                if (upgradeMaterial)
                    upgradeMaterial.SetUsed(it == item);
            }
        }
    }

    internal override void Fix(bool isNowAppear)
    {
        if (!isNowAppear)
            return;

        int rnd = mRandom.Range(0, total_pupularity);
        int sum = 0;
        for (int i = 0; i < items.Length; i++)
        {
            var item = items[i];
            bool fnd = false;
            // Cumulative weights pick the item. With weights 10 and 20, a draw of 15 skips the
            // first (sum 10) and takes the second. The upper bound is included, so a draw of 10
            // takes the first.
            if (rnd >= 0 && rnd <= sum + item.popularity)
            {
                fnd = true;
                rnd = -1;
            }
            if (fnd)
            {
                SetSelectItem(item);
                break;
            }
            sum += item.popularity;
        }
    }
}
