using UnityEngine;

public static class hLodGroup
{
    /// <summary>
    /// http://answers.unity3d.com/answers/962106/view.html
    /// </summary>
    public static float MaxDist(this LODGroup lod, float fovY = 70, float Aspect = 1.8f)
    {
        // Walks from the last LOD toward the first and stops at the first one with a nonzero
        // transition height once some renderer scale is nonzero. maxVal keeps the largest absolute
        // lossyScale component seen so far.
        LOD[] lods = lod.GetLODs();
        float maxVal = 0;
        float size = 0;
        for (int i = lods.Length - 1; i >= 0; i--)
        {
            LOD aLOD = lods[i];
            size = aLOD.screenRelativeTransitionHeight;
            for (int j = 0; j < aLOD.renderers.Length; j++)
            {
                Renderer aRenderer = aLOD.renderers[j];
                if (aRenderer != null)
                {
                    Vector3 aScale = aRenderer.transform.lossyScale;
                    maxVal = Mathf.Max(maxVal, Mathf.Max(Mathf.Abs(aScale.x), Mathf.Max(Mathf.Abs(aScale.y), Mathf.Abs(aScale.z))));
                }
            }
            if (maxVal > 0 && size > 0)
                break;
        }
        // Example: lod.size 2, scale 1, defaults, height 0.1 gives 2·70·1.8/10 = 25.2. With no
        // LODs this is 0/0, so NaN.
        return lod.size * maxVal * fovY * Aspect / (size * 100);
    }
    /// <summary>
    /// Расчитывает км на котором объект перейдет в след. уровень.
    /// </summary>
    /// <param name="size">размер в абсолютных метрах</param>
    /// <param name="screenH">screenRelativeTransitionHeight, от 0 до 1 - высота на экране в % (удобно подобрать чтобы модельки не лезли в кадр) </param>
    public static float CalcDist(float size, float screenH, float fovY = 70, float Aspect = 1.8f)
    {
        // Example: size 2, screenH 0.1 gives 2·70·1.8/10 = 25.2.
        return size * fovY * Aspect / (screenH * 100);
    }

    /// <summary>
    /// Inverse of CalcDist on a 0..100 scale: lodSize 2 at distance 25.2 gives 10, matching screenH
    /// 0.1. A zero distance gives infinity, which the clamp turns into 100.
    /// </summary>
    public static float CalcPercent(float DistToCam, float lodSize, float fieldOfView = 70, float aspect = 1.8f)
    {
        if (lodSize < Mathf.Epsilon)
            return 100;
        return Mathf.Clamp(lodSize * fieldOfView * aspect / DistToCam, 0, 100);
    }


    /// <summary>
    /// Меньшее screenRelativeTransitionHeight успользуется в MaxDist
    /// </summary>
    public static float MinH(this LODGroup lod)
    {
        LOD[] lods = lod.GetLODs();
        // Starts at 1, so the result is never above 1, and it is 1 when there are no LODs.
        float rez = 1;
        for (int i = 0; i < lods.Length; i++)
        {
            rez = Mathf.Min(rez, lods[i].screenRelativeTransitionHeight);
        }
        return rez;
    }
}
