/*
 * Declares an empty component with no fields, methods or behavior.
 */
using UnityEngine;

public class FixedFBX : MonoBehaviour {
}
