/*
 * Gives each car its own copies of the body, wheel and per-part materials, and keeps their colour,
 * metallic, gloss and texture in step. Awake clones the source materials, gathers LOD materials
 * from car.lodsRenderes and calls Apply. Every later change (random view, texture choice, load,
 * override) edits the Mat fields or texture and then calls Apply again to push them to the copies.
 * CheckSharedMats swaps source materials on a renderer for those copies, so Awake must have run
 * first. Setting comparisons allow a 0.001 tolerance per component.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.Linq;

public class CarMaterial : MonoBehaviour, SaveLoad, RandomView
{
    [Serializable]
    public class Mat
    {
        public Material mat;
        public Color color;
        public float Mettalic = 0.3f;
        public float Gloss = 0.6f;

        internal Material usedMatreial;

        public List<Material> lodMaterials = new List<Material>();

        /// <summary>
        /// Clones mat so edits never touch the shared asset; the editor-only suffix marks the copy
        /// in the inspector.
        /// </summary>
        internal void Init()
        {
            if (mat)
            {
                usedMatreial = Instantiate<Material>(mat);
                if (Application.isEditor)
                {
                    usedMatreial.name += "_used";
                }
            }
        }
        /// <summary>
        /// Colour precedence: the override body colour (skipped for wheels) beats forced white,
        /// which beats the stored colour. The texture is set only when useTex is true, so wheels
        /// keep their own. Gloss is capped, e.g. a stored 1.0 is sent as 0.98. LOD materials
        /// receive only the colour.
        /// </summary>
        internal void Apply(Texture texture, bool useTex, bool forceColorWhite, CarUpgradeMaterial overrideMat, bool itWheel)
        {
            Color color = forceColorWhite ? Color.white : this.color;
            if (!itWheel && overrideMat && overrideMat.isOverrideBodyColor)
            {
                color = overrideMat.overrideBodyColor;
            }

            if (usedMatreial)
            {
                usedMatreial.color = color;
                if (useTex)
                {
                    usedMatreial.SetTexture("_Main", texture);
                }
                usedMatreial.SetFloat("_Mettalic", Mettalic);
                usedMatreial.SetFloat("_Gloss", Mathf.Min(Gloss, 0.98f));
            }

            foreach (Material m in lodMaterials)
            {
                m.color = color;
            }
        }
        internal void SaveLoad(XmlElement el, bool isSave, CarControl car)
        {
            nHelp.Float(el, "Mettalic", ref Mettalic, car.view.menuMettalic);
            nHelp.Float(el, "Gloss", ref Gloss, car.view.menuGloss);
            nHelp.Color(el, "Color", ref color, car.view.menuColor);
        }

        /// <summary>
        /// Copies only the tunable values; material references and their copies stay as they are.
        /// </summary>
        public void CloneData(Mat from)
        {
            color = from.color;
            Mettalic = from.Mettalic;
            Gloss = from.Gloss;
        }

        /// <summary>
        /// True only when metallic, gloss and all four colour channels each differ by at most 0.001
        /// from w.
        /// </summary>
        public bool isNotChanget(Mat w)
        {
            if (isFloatChanget(Mettalic, w.Mettalic))
            {
                return false;
            }
            if (isFloatChanget(Gloss, w.Gloss))
            {
                return false;
            }
            if (isColorChanget(color, w.color))
            {
                return false;
            }
            return true;
        }
    }


    [Tooltip("Body")]
    public Mat body = new Mat();
    [Tooltip("Wheel")]
    public Mat wheel = new Mat();

    public CarUpgradeMaterial overrideMat = null;
    public Texture texture;
    public Texture[] textures;
    internal CarPaintItems paintItems;

    public CarControl car;
    public CarMaterialPart[] parts;

    /// <summary>
    /// Scratch buffer for Renderer.GetMaterials, cleared after each renderer so entries do not pile
    /// up.
    /// </summary>
    internal static List<Material> tmpList = new List<Material>();
    private static Texture2D whiteTexture;
    private const string Car_Base_LOD2 = "Car_Base_LOD2 (Instance)";

    public const string carLodShaderName = "Custom/Car/CarLodShader";

    internal static bool isColorChanget(Color c1, Color c2)
    {
        if (isFloatChanget(c1.r, c2.r)) { return true; }
        if (isFloatChanget(c1.g, c2.g)) { return true; }
        if (isFloatChanget(c1.b, c2.b)) { return true; }
        if (isFloatChanget(c1.a, c2.a)) { return true; }
        return false;
    }
    internal static bool isVec3Changet(Vector3 c1, Vector3 c2)
    {
        if (isFloatChanget(c1.x, c2.x)) { return true; }
        if (isFloatChanget(c1.y, c2.y)) { return true; }
        if (isFloatChanget(c1.z, c2.z)) { return true; }
        return false;
    }
    /// <summary>
    /// Tolerance test: 0.3 against 0.3005 counts as unchanged, 0.3 against 0.302 as changed.
    /// </summary>
    internal static bool isFloatChanget(float f1, float f2)
    {
        return Mathf.Abs(f1 - f2) > 0.001f;
    }
    void Awake()
    {
        paintItems = GetComponent<CarPaintItems>();

        // With textures emptied at play time, the texture branches in ChangeView and
        // RandomTextureIfPossible need more than one entry and are skipped until the array is
        // refilled.
        if (Application.isPlaying)
        {
            textures = new Texture[0];
            texture = null;
        }

        body.Init();
        wheel.Init();

        // LOD materials are picked here by shader name and recoloured on every Apply.
        foreach (var _m in car.lodsRenderes)
        {
            _m.GetMaterials(tmpList);
            foreach (var _m2 in tmpList)
            {
                if (_m2.shader && _m2.shader.name == carLodShaderName)
                {
                    body.lodMaterials.Add(_m2);
                }
            }
            tmpList.Clear();
        }

        for (int i = 0; i < parts.Length; i++)
        {
            parts[i].Init();
        }

        Apply();
    }

    /// <summary>
    /// Texture precedence: override body texture, then the paint render texture, then texture. When
    /// paint items are in use, body and parts are forced to white. The wheel gets its own colour
    /// and no texture.
    /// </summary>
    internal void Apply()
    {
        bool usePaintTexture = paintItems && paintItems.isNeedUse();
        Texture useTexture = usePaintTexture ? paintItems.textureRt : texture;
        if (overrideMat && overrideMat.isOverrideBodyTex)
        {
            useTexture = overrideMat.bodyTexture;
        }
        body.Apply(useTexture, true, usePaintTexture, overrideMat, false);
        wheel.Apply(null, false, false, overrideMat, true);
        for (int i = 0; i < parts.Length; i++)
        {
            var p = parts[i];
            p.mat.Apply(useTexture, true, usePaintTexture, overrideMat, false);
        }
        ApplyLod2BodyColor();
    }

    /// <summary>
    /// Matches by the shader object CarData.me.LodShader, not by name, and copies body.color into
    /// each match using the shared Nuligine.tmp_matList buffer.
    /// </summary>
    private void ApplyLod2BodyColor()
    {
        var mats = Nuligine.tmp_matList;

        foreach (var _m in car.lodsRenderes)
        {
            _m.GetMaterials(mats);

            foreach (var _m2 in mats)
            {
                if (_m2 && _m2.shader == CarData.me.LodShader)
                {
                    _m2.color = body.color;
                }
            }
            mats.Clear();
        }
    }
    /// <summary>
    /// Random RGB or a generated colour, with metallic and gloss drawn between 0.3 and 0.8, and
    /// paint items cleared. Random.Range(0, 100) &gt; 90 holds for 91 to 99, about a 9% chance of a
    /// texture. A null textures[0] is skipped by starting the pick at 1, and a non-null pick turns
    /// the body white.
    /// </summary>
    public void ChangeView(bool randomColor = false)
    {
        if (randomColor)
        {
            body.color = new Color(mRandom.Range(0f, 1f), mRandom.Range(0f, 1f), mRandom.Range(0f, 1f));
        }
        else
        {
            body.color = CarColorGenerator.Generate();
        }
        body.Mettalic = mRandom.Range(0.3f, 0.8f);
        body.Gloss = mRandom.Range(0.3f, 0.8f);

        texture = null;
        if (paintItems)
        {
            paintItems.RemoveAllItemsAndReset();
        }

        if (textures.Length > 1 && UnityEngine.Random.Range(0, 100) > 90)
        {
            int rnd = UnityEngine.Random.Range(textures[0] ? 0 : 1, textures.Length);
            texture = textures[rnd];
            body.color = texture ? Color.white : body.color;
        }

        Apply();
    }

    /// <summary>
    /// Unlike ChangeView, with two or more textures a texture is always picked; otherwise only the
    /// colour changes.
    /// </summary>
    public void RandomTextureIfPossible()
    {
        if (textures.Length > 1)
        {
            int rnd = UnityEngine.Random.Range(textures[0] ? 0 : 1, textures.Length);
            texture = textures[rnd];
            body.color = texture ? Color.white : body.color;

            Apply();
        }
        else
        {
            body.color = CarColorGenerator.Generate();

            Apply();
        }
    }

    /// <summary>
    /// Replaces source materials on the renderer with this car's copies and writes the array back.
    /// A part matches only when it sits on the renderer's own GameObject; setting m to null then
    /// keeps the body and wheel checks from running for that slot. Unmatched slots keep their
    /// material.
    /// </summary>
    public Material[] CheckSharedMats(MeshRenderer mr)
    {
        Material[] mats = mr.sharedMaterials;
        for (int i = 0; i < mats.Length; i++)
        {
            Material m = mats[i];

            for (int p = 0; p < parts.Length; p++)
            {
                var part = parts[p];
                if (part.gameObject == mr.gameObject)
                {
                    if (part.mat.mat == m)
                    {
                        mats[i] = part.mat.usedMatreial;
                        m = null;
                    }
                }
            }

            if (m)
            {
                if (m == body.mat)
                {
                    mats[i] = body.usedMatreial;
                }
                else if (m == wheel.mat)
                {
                    mats[i] = wheel.usedMatreial;
                }
            }
        }

        mr.sharedMaterials = mats;

        return mats;
    }

    /// <summary>
    /// Stores everything under a CarMaterial child with Body and Wheels children. The texture is
    /// saved by name, or as an empty string when there is none.
    /// </summary>
    public void SaveLoad(XmlElement _el, bool isSave)
    {
        var el = isSave ? nHelp.Add(_el, "CarMaterial") : nHelp.Get(_el, "CarMaterial");
        if (null != el)
        {
            nHelp.NowSave(el, isSave);
            if (isSave)
            {
                body.SaveLoad(nHelp.Add(el, "Body"), isSave, car);
                wheel.SaveLoad(nHelp.Add(el, "Wheels"), isSave, car);
                nHelp.SetString(el, "Texture", texture ? texture.name : "");
            }
            else
            {
                body.SaveLoad(nHelp.Get(el, "Body"), isSave, car);
                wheel.SaveLoad(nHelp.Get(el, "Wheels"), isSave, car);

                SetTextureName(nHelp.GetString(el, "Texture", ""));
            }
        }

    }

    /// <summary>
    /// An empty name clears the texture. Otherwise the last entry with that name wins, and an
    /// unknown name leaves texture as it was. Apply runs either way.
    /// </summary>
    private void SetTextureName(string set)
    {
        if (string.IsNullOrEmpty(set))
        {
            texture = null;
        }
        else
        {
            for (int i = 0; i < textures.Length; i++)
            {
                if (textures[i] && textures[i].name == set)
                {
                    texture = textures[i];
                }
            }
        }

        Apply();
    }

    /// <summary>
    /// Returns early on the same reference, skipping a redundant Apply.
    /// </summary>
    public void SetOverride(CarUpgradeMaterial setOverride)
    {
        if (overrideMat == setOverride)
        {
            return;
        }

        overrideMat = setOverride;
        Apply();
    }
}
