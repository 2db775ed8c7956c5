/// <summary>
/// Counts enabled instances, and isNeedDisable is true while any exists. isAdded ensures each
/// instance changes the count at most once per enable, so a disable followed by destroy does not
/// subtract twice.
/// </summary>
public class DisableGameUI : UnityEngine.MonoBehaviour
{
    public static int CountCreated;
    public static bool isNeedDisable { get { return CountCreated > 0; } }

    private bool isAdded;
    private void OnEnable()
    {
        if (!isAdded)
        {
            isAdded = true;
            CountCreated++;
        }
    }

    private void OnDisable()
    {
        if (isAdded)
        {
            isAdded = false;
            CountCreated--;
        }
    }
    private void OnDestroy()
    {
        OnDisable();
    }
}
