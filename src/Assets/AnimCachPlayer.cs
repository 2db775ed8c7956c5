/*
 * Base for animator state behaviours that need the PlayerControl; GetPlayer finds it on the
 * animator's parents or object and caches it.
 */
using UnityEngine;

public class AnimCachPlayer : StateMachineBehaviour
{
    private PlayerControl _player;

    protected PlayerControl GetPlayer(Animator anim)
    {
        if (!_player)
        {
            _player = anim.GetComponentInParent<PlayerControl>();
            if (!_player)
            {
                _player = anim.GetComponent<PlayerControl>();
            }
        }

        return _player;
    }
}
