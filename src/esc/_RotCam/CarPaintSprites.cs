/*
 * Keeps a catalog of paint sprites grouped into folders, and records which paid sprites the player
 * owns. Awake sets the static me to this instance and loads ownership from the PlayerPrefs key
 * "OwnSprites", a list of texture names joined by '@'. SpriteInfo loads its texture through
 * ResourceLoading and keeps it held for 5 seconds on each access. It also decides whether a price
 * applies and writes the isInvert shader flag. Lookups by texture name check folders in list order
 * and return the first match, or null.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class CarPaintSprites : MonoBehaviour
{
    public static CarPaintSprites me;

    void Awake()
    {
        me = this;
        LoadOwn();
    }

    public List<Folder> folders = new List<Folder>();

    [System.Serializable]
    public class Folder
    {
        public string name;
        public int sortIdx;

        /// <summary>
        /// Linear scan returning the first sprite whose texutreName equals the name, or null.
        /// </summary>
        public SpriteInfo FindSpriteByName(string spriteName)
        {
            for (int i = 0; i < sprites.Count; i++)
            {
                SpriteInfo spriteInfo = sprites[i];
                if (spriteInfo.texutreName == spriteName)
                    return spriteInfo;
            }
            return null;
        }

        public List<SpriteInfo> sprites = new List<SpriteInfo>();
    }
    [System.Serializable]
    public class SpriteInfo
    {
        public Sprite sprite;
        public string texutreName;
        public string fullPath;
        public int texW;
        public int texH;
        public int price;
        public bool useCoins;

        public TypeVinil type;

        public bool isOwn;
        /// <summary>
        /// Returns null until ResourceLoading reports the item loaded. Each read resets the hold
        /// time to 5 seconds.
        /// </summary>
        internal Texture texture
        {
            get
            {
                ResourceLoading.Item item = ResourceLoading.GetItem(fullPath);
                item.holdSec = 5;
                if (!item.isLoaded(true))
                    return null;
                return item.obj as Texture2D;
            }
        }
        internal bool invert { get { return type == TypeVinil.Vinil_Invert; } }

        internal bool isOwnOrZeroPrice()
        {
            // An empty fullPath counts as free, so such a sprite shows no cost and is never put up
            // for purchase.
            if (string.IsNullOrEmpty(fullPath)) return true;
            return isOwn || price == 0;
        }

        internal void SetInvert2Mat(Material mat)
            => SetInvert2Mat(mat, invert);

        internal static void SetInvert2Mat(Material mat, bool setInvert)
        {
            mat.SetFloat("isInvert", setInvert ? 1 : 0);
        }

        /// <summary>
        /// Only the first change to owned sends the analytics event. The event holds the texture
        /// name and the price under "coins" or "diamonds".
        /// </summary>
        internal void SetOwn()
        {
            if (isOwn) return;
            isOwn = true;
            string categer = "CarPaint";
            Dictionary<string, object> val = new Dictionary<string, object>();
            val.Add("sprite", texutreName);
            val.Add(useCoins ? "coins" : "diamonds", price);
            Analytics.CustomEvent(categer, val);
        }

        public bool isLoaded()
        {
            ResourceLoading.Item item = ResourceLoading.GetItem(fullPath);
            item.holdSec = 5;
            return item.isLoaded(true);
        }

        public float GetSizeAcpect()
        {
            // The cast forces float division, so 512x128 gives 4. A zero texH gives infinity, or
            // NaN when both sizes are zero.
            return texW / (float)texH;
        }
    }

    public enum TypeVinil
    {
        Vinil,
        Vinil_Invert,
        FillCollor,
    }

    /// <summary>
    /// Only paid, owned sprites with a name are written, each followed by '@'. Free sprites count
    /// as owned anyway through isOwnOrZeroPrice.
    /// </summary>
    internal void SaveOwn()
    {
        StringBuilder sb = new StringBuilder();
        foreach (Folder folder in folders)
        {
            foreach (SpriteInfo sprite in folder.sprites)
                if (sprite.price > 0 && sprite.isOwn
                    && !string.IsNullOrEmpty(sprite.texutreName))
                    sb.Append(sprite.texutreName).Append("@");
        }
        PlayerPrefs.SetString("OwnSprites", sb + "");
        PlayerPrefs.Save();
    }

    internal void LoadOwn()
    {
        // For each stored name, only the first paid, not yet owned sprite with that name is
        // marked. The outer break stops the search in later folders.
        string[] vs = PlayerPrefs.GetString("OwnSprites", "").Split('@');
        foreach (string s in vs)
        {
            foreach (Folder folder in folders)
            {
                bool becameOwn = false;
                foreach (SpriteInfo sprite in folder.sprites)
                    if (sprite.price > 0 && !sprite.isOwn && sprite.texutreName == s)
                    {
                        sprite.isOwn = true;
                        becameOwn = true;
                        break;
                    }
                if (becameOwn) break;
            }
        }
    }

    public SpriteInfo FindSpriteByName(string spriteName)
    {
        for (int i = 0; i < folders.Count; i++)
        {
            Folder item = folders[i];
            SpriteInfo spriteInfo = item.FindSpriteByName(spriteName);
            if (spriteInfo != null)
                return spriteInfo;
        }
        return null;
    }

}
