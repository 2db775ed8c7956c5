/*
 * Hides and re-shows the head-area cosmetic meshes (Head, Hat, Glasses, Mask and Heir skins) and
 * converts between the head bone's rotation and a camera rotation. Init caches the bones and the
 * inverse of the head's rest rotation relative to the root. GetRotationForCam and SetHeadBoneRot
 * apply that offset in opposite directions, so each undoes the other. SetVisibleHead keeps the
 * component enabled only while the head is hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerHead : MonoBehaviour
{
    private Dictionary<Renderer, Material[]> wasMats = new Dictionary<Renderer, Material[]>();
    internal bool isHeadVisible = true;
    internal Material[] HideMaterials;
    public PlayerControl player;
    public Transform headTr;
    public Transform SpineTr;
    public Quaternion baseHeadRot;

    /// <summary>
    /// Must run before the rotation methods; the component starts disabled because the head starts
    /// visible.
    /// </summary>
    internal void Init()
    {
        this.player = this.GetComponent<PlayerControl>();
        this.headTr = this.player.animator.GetBoneTransform(HumanBodyBones.Head);
        this.SpineTr = this.player.animator.GetBoneTransform(HumanBodyBones.Spine);
        this.baseHeadRot = nHelp.Inverse(nHelp.localRotationByTransform(this.headTr, this.transform));
        this.enabled = false;
    }

    internal Quaternion GetRotationForCam()
    {
        return this.headTr.rotation * this.baseHeadRot;
    }

    public void SetHeadBoneRot(Quaternion camTrRotation)
    {
        this.headTr.rotation = camTrRotation * nHelp.Inverse(this.baseHeadRot);
    }

    /// <summary>
    /// Meshes are touched only on a real change.
    /// </summary>
    internal void SetVisibleHead(bool set)
    {
        if (set != this.isHeadVisible)
            this.SetVisibleItems(set);
        this.isHeadVisible = set;
        this.enabled = !set;
    }

    /// <summary>
    /// Hides the meshes again while the head is hidden; does nothing while it is visible.
    /// </summary>
    internal void UpVisibleItems()
    {
        if (this.isHeadVisible)
            return;
        this.SetVisibleItems(false);
    }

    private void SetVisibleItems(bool setVisible)
    {
        // While a FlyCamera exists, hiding is turned into showing. Slots with no current skin are
        // skipped.
        if (!setVisible && FlyCamera.me)
            setVisible = true;
        PlayerSaveLoad.CurSkin skinByType1 = this.player.saveLoad.GetCurSkinByType(PlayerSkin.Type.Head);
        if (skinByType1 != null)
            skinByType1.SetVisibleMeshRender(setVisible);
        PlayerSaveLoad.CurSkin skinByType2 = this.player.saveLoad.GetCurSkinByType(PlayerSkin.Type.Hat);
        if (skinByType2 != null)
            skinByType2.SetVisibleMeshRender(setVisible);
        PlayerSaveLoad.CurSkin skinByType3 = this.player.saveLoad.GetCurSkinByType(PlayerSkin.Type.Glasses);
        if (skinByType3 != null)
            skinByType3.SetVisibleMeshRender(setVisible);
        PlayerSaveLoad.CurSkin skinByType4 = this.player.saveLoad.GetCurSkinByType(PlayerSkin.Type.Mask);
        if (skinByType4 != null)
            skinByType4.SetVisibleMeshRender(setVisible);
        PlayerSaveLoad.CurSkin skinByType5 = this.player.saveLoad.GetCurSkinByType(PlayerSkin.Type.Heir);
        if (skinByType5 == null)
            return;
        skinByType5.SetVisibleMeshRender(setVisible);
    }

    private bool isExists(Material mat)
    {
        if (this.HideMaterials != null)
        {
            foreach (Material material in this.HideMaterials)
            {
                if (material == mat)
                    return true;
            }
        }
        return false;
    }
}
