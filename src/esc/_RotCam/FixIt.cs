/*
 * Base component with a virtual Fix hook that takes a flag and does nothing here, for subclasses
 * to override.
 */
using UnityEngine;

public class FixIt : MonoBehaviour
{
    internal virtual void Fix(bool isNowAppear)
    {

    }
}
