/*
 * Only stores a public CarControl reference for other components to read.
 */
using UnityEngine;

public class CarMeshDistancesInfo : MonoBehaviour
{
	public CarControl car;
}
