/*
 * Singleton holding scream and police radio sound prefabs, with me set in Start.
 * GetRandomScreamSound picks from the male or female array via mRandom.Choice.
 */
using UnityEngine;

public class TrafficSounds : MonoBehaviour
{
    public static TrafficSounds me;

    public GameObject[] RadioPoliceSounds;
    public GameObject[] MaleScreamSounds;
    public GameObject[] FemaleScreamSounds;

    private void Start()
    {
        me = this;
    }

    internal GameObject GetRandomScreamSound(bool isMale)
    {
        return isMale ? mRandom.Choice(MaleScreamSounds) : mRandom.Choice(FemaleScreamSounds);
    }
}
