/*
 * Holds one part's own material settings, recording its starting colour before cloning.
 */
using UnityEngine;

public class CarMaterialPart : MonoBehaviour
{
    public CarMaterial.Mat mat;
    public bool UseColorAsBase;
    internal Color BaseColor;

    public void Init()
    {
        BaseColor = mat.color;
        mat.Init();
    }
}
