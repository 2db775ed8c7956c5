/*
 * Tags a transform as the middle, left or right foot anchor, with a rotation flag.
 */
using System;
using UnityEngine;

public class FootsPos : MonoBehaviour
{
	public Type type = Type.Middle;
	public bool useRotation = false;

	public enum Type{Middle, Left, Right}

}
