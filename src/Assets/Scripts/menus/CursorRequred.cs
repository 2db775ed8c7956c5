/// <summary>
/// Keeps a static list of enabled instances without duplicates. hCursor rechecks its state only
/// when membership actually changes, and destruction reuses the disable path.
/// </summary>
public class CursorRequred : UnityEngine.MonoBehaviour
{
    private void OnEnable()
    {
        if (nHelp.AddIfNotExits(instances, this))
        {
            hCursor.CheckState();
        }
    }

    private void OnDisable()
    {
        if (instances.Remove(this))
        {
            hCursor.CheckState();
        }
    }
    private void OnDestroy()
    {
        OnDisable();
    }

    internal static System.Collections.Generic.List<CursorRequred> instances
        = new System.Collections.Generic.List<CursorRequred>();
}
