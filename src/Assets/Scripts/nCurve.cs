/*
 * Logs through Debug.Log C# statements that rebuild the given AnimationCurve. It writes a header
 * with the key count. Then, for each Keyframe, it gives the time, value, tangents and tangentMode,
 * followed by AddKey on curve_name.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Text;

public class nCurve {

    internal static void PrintCreateInfo( AnimationCurve curve, string curve_name)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("Curve " + curve_name + " keys " + curve.keys.Count() + "\n\n");
        sb.Append("Keyframe k;\n");
        for (int i = 0; i < curve.keys.Length; i++)
        {
            Keyframe k = curve.keys[i];
            sb.Append("k = new Keyframe(" + k.time + "f," + k.value + "f," + k.inTangent + "f," + k.outTangent + "f);\n");
            sb.Append("k.tangentMode = "+ k.tangentMode +";\n");
            sb.Append(curve_name + ".AddKey(k);\n");
        }
        sb.Append("------------------- END \n");
        Debug.Log(sb);
    }
}
