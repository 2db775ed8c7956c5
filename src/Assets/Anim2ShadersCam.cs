/*
 * Placed on a camera. Before it renders, updates every Anim2Shaders group, then every standalone
 * Anim2Shader with distance throttling, then runs the queued Weapone updates and empties the
 * queue.
 */
using UnityEngine;

public class Anim2ShadersCam : MonoBehaviour
{
    private void OnPreRender()
    {
        // work onl current cam
        for (var i = 0; i < Anim2Shaders.instances.Count; i++)
        {
            Anim2Shaders.instances[i].UpdateManual();
        }

        // optimization
        for (var i = 0; i < Anim2Shader.instances.Count; i++)
        {
            Anim2Shader.instances[i].UpdateManual(true);
        }

        // оружие и гильзы
        for (var i = 0; i < Weapone.NeedUpAfterAnimations.Count; i++)
        {
            var item = Weapone.NeedUpAfterAnimations[i];
            if (item)
            {
                item.UpAfterAnimations();
            }
        }

        Weapone.NeedUpAfterAnimations.Clear();
    }
}
