/*
 * Holds a decal's textures and shading settings and turns them into materials. Each GetMaterial_*
 * call clones a shader material from DecalRendererSystem.cur on first use, fills it, and caches it
 * so later calls return that same instance. Reset drops the DS and FD caches so the next call
 * rebuilds them; the mip-stream cache is kept.
 */
using UnityEngine;

public class DecalData : MonoBehaviour {

    public Color debugColor = Color.green;

    public int delCount = 3;

    public Sprite texture;
    public Texture2D diffuse;
    public Texture normalMap;

    public Texture baseTexW;
    public Texture baseTexH;


    public float BumpScale = 1f;

    public float colorOverride = 1;
    public float bumpOverride = 1;
    public float specularOverride = 1f;

    public Color specularColor = Color.black;
    public float specular = 0.3f;

    public string group;


    Material mat_ds;
    Material mat_fd;
    Material mat_ds_mipstream;

    public float splineStepOffset = 0;
    public Vector2 baseSize;



    public Quality quality = null;


    public Material GetMaterial_DS() {
        // Cached material is returned as is, so field changes made after the first call only reach
        // it after Reset.
        if (mat_ds) return mat_ds;
        mat_ds = new Material(DecalRendererSystem.cur.GetDS());
        InitMat(mat_ds);
        return mat_ds;
    }

    public Material GetMaterial_FD() {
        if (mat_fd) return mat_fd;
        mat_fd = new Material(DecalRendererSystem.cur.diffuse_fd);
        InitMat(mat_fd);
        return mat_fd;
    }

    public Material GetMaterial_DS_MipStream() {
        if (mat_ds_mipstream) return mat_ds_mipstream;
        mat_ds_mipstream = new Material(DecalRendererSystem.cur.ds_TextureStream);
        // Unlike SetSprite, this uses the sprite's whole atlas texture and sets no offset or
        // scale.
        mat_ds_mipstream.SetTexture("_Diffuse", texture? texture.texture: diffuse);
        SetNormalMap(mat_ds_mipstream);
        return mat_ds_mipstream;
    }

    public void InitMat(Material mat) {
        SetSprite(mat);
        SetNormalMap(mat);
        mat.SetFloat("_colorOverride", colorOverride);
        mat.SetFloat("_bumpOverride", bumpOverride);
        mat.SetFloat("_specularOverride", specularOverride);
        mat.SetFloat("_BumpScale", normalMap ? BumpScale : 1f);

        // Specular strength travels in the color's alpha, and this also writes into the
        // specularColor field.
        specularColor.a = specular;
        mat.SetColor("_specular", specularColor);
    }

    void SetSprite(Material material) {
        // A diffuse texture takes precedence over the sprite. If neither is set, _Diffuse is left
        // untouched.
        if (diffuse) {
            material.SetTexture("_Diffuse", diffuse);
            material.SetTextureOffset("_Diffuse", new Vector2(0, 0));
            material.SetTextureScale("_Diffuse", new Vector2(1, 1));
        } else {
            if (texture) {
                // Pixel rect becomes UV offset and scale: x 256, width 128 on a 512-wide atlas
                // gives offset 0.5, scale 0.25.
                var rect = texture.textureRect;
                rect.x /= texture.texture.width;
                rect.y /= texture.texture.height;
                rect.width /= texture.texture.width;
                rect.height /= texture.texture.height;
                material.SetTexture("_Diffuse", texture.texture);
                material.SetTextureOffset("_Diffuse", new Vector2(rect.x, rect.y));
                material.SetTextureScale("_Diffuse", new Vector2(rect.width, rect.height));
            }
        }
    }

    void SetNormalMap(Material material) {
        if (normalMap == null) return;
        material.SetTexture("_BumpMap", normalMap);
    }

    public Vector2  GetBaseSize() {
        return baseSize;
    }

    public void Reset() {
        mat_ds = null;
        mat_fd = null;
    }


    public Rect ModyAcpectRectByTexSize(Rect rect) {
        // Sizes below 1 count as unknown, so the rect is returned unchanged.
        if (baseSize.x < 1 || baseSize.y < 1) return rect;
        var acp = baseSize.x / baseSize.y;
        // The rect shrinks along one axis and stays centred. For 50x100, acp is 0.5, so x 0 and
        // width 1 become 0.25 and 0.5. For 200x100, the height is halved in the same way.
        if (acp < 0.99f) {
            rect.x += rect.width * (1-acp)*0.5f;
            rect.width *= acp;
        } else if(acp > 1.001f) {
            rect.y += (rect.height - rect.height / acp)*0.5f;
            rect.height /= acp;
        }
        return rect;
    }

}
