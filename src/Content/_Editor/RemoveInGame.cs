/*
 * Destroys its GameObject at Start; with onlyInRealGame set, it is kept unless Nuligine.RealGame
 * is true.
 */
using UnityEngine;

public class RemoveInGame : MonoBehaviour {

    public bool onlyInRealGame;

    void Start () {
        if (onlyInRealGame && !Nuligine.RealGame)
            return;
        GameObject.Destroy (gameObject);
    }
}
