/*
 * Debug panel: OnGUI draws one button at x 300 and y gui_y that toggles the subsystem chosen by
 * type, and its label names the action the next click takes. SetEnalbed stores the new state and
 * applies it to one of these: the hips bones of each player control, the trigger objects of every
 * control, the map loader object, the cpu and gpu objects in opposition, or the global shader
 * keywords for one-bone skinning and skipped GPU skinning.
 */
using UnityEngine;

public class DisablePhysics : MonoBehaviour
{
    MapProLoader map;
    public GameObject cpu;
    public GameObject gpu;
    public enum Type
    {
        Bones,
        BonePhysics,
        Map,
        CPU,
        OneBonePerVertex,
        SkipGPUSkinnig,
        NotUpdateTrBodyesIfNear,
        HandBones,
    }
    public Type type;

    /// <summary>
    /// Starts true, so the first click disables.
    /// </summary>
    bool nowEnabled = true;
    public float gui_y = 300;
    void OnGUI()
    {
        if (nowEnabled)
        {
            if (GUI.Button(new Rect(300, gui_y, 300, 50), "Disable " + type.ToString())) { SetEnalbed(false); return; }
        }
        else
        {
            if (GUI.Button(new Rect(300, gui_y, 300, 50), "Enable " + type.ToString())) SetEnalbed(true);
        }


    }

    private void SetEnalbed(bool s)
    {
        nowEnabled = s;

        if (type == Type.Bones)
        {
            for (int i = 0; i < Control.controls.Count; i++)
            {
                var con = Control.controls[i] as PlayerControl;
                if (con) con.anims.hips.gameObject.SetActive(nowEnabled);
            }
        }
        else if (type == Type.BonePhysics)
        {
            for (int i = 0; i < Control.controls.Count; i++)
                Control.controls[i].triggers.gameObject.SetActive(nowEnabled);
        }
        else if (type == Type.Map)
        {
            // The map loader is taken from MapProLoader.me on first use and cached.
            if (!map) map = MapProLoader.me;
            map.gameObject.SetActive(nowEnabled);
        }
        else if (type == Type.CPU)
        {
            cpu.SetActive(nowEnabled);
            gpu.SetActive(!nowEnabled);
        }

        else if (type == Type.OneBonePerVertex)
        {
            if (nowEnabled) Shader.EnableKeyword("ONE_BONE_PER_VERTEX");
            else Shader.DisableKeyword("ONE_BONE_PER_VERTEX");
        }
        else if (type == Type.SkipGPUSkinnig)
        {
            if (nowEnabled) Shader.EnableKeyword("SKIP_GPU_SKINNING");
            else Shader.DisableKeyword("SKIP_GPU_SKINNING");
        }
        else if (type == Type.NotUpdateTrBodyesIfNear)
        {
            
        }
        else if (type == Type.HandBones)
        {
            // This branch ignores the new state: every click that reaches it calls
            // RemoveUnusedBonesOnServer on each PlayerRagDoll under this object.
            var trs = GetComponentsInChildren<PlayerRagDoll>();
            foreach(var el in trs)
            {
                el.RemoveUnusedBonesOnServer();
            }
        }
    }
}
