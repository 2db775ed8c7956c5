/*
 * Hands out car colours from one shared instance that is set in Awake. About one call in every 21
 * gets a fully random RGB colour. The others pick a weighted palette entry and jitter it in HSV
 * space.
 */
using UnityEngine;

public class CarColorGenerator : MonoBehaviour {

    /// <summary>
    /// singleton
    /// </summary>
    static CarColorGenerator me;

    [System.Serializable]
    public struct ColorVal {
        public Color color;
        [Range(0, 100)]
        public float percent;
    }

    /// <summary>
    /// all variants
    /// </summary>
    public ColorVal[] colors;


    /// <summary>
    /// highest probability among all variants
    /// </summary>
    float maxPercent;

    int genCount;

    void Awake() {

        me = this;

        for (int v = 0; v < colors.Length; v++)
            maxPercent = Mathf.Max(maxPercent, colors[v].percent);
    }


    /// <summary>
    /// Returns gray until some instance has run Awake.
    /// </summary>
    public static Color Generate() {
        if (!me) return Color.gray;
        return me.Gen();
    }

    Color Gen() {

        // genCount starts at 0, so call 1 is random, calls 2 to 21 count 19 down to 0, and call 22
        // is random again.
        if (--genCount < 0) {

            genCount = 20;
            return new Color(mRandom.Range(0, 1f), mRandom.Range(0, 1f), mRandom.Range(0, 1f));
        }


        // Starting after a random index and wrapping, the loop returns the first entry whose
        // percent exceeds rand, so higher percents win more often. An entry at maxPercent always
        // qualifies, so gray comes back only when colors is empty or every percent is zero.
        float rand = mRandom.Range(0, maxPercent);

        int ind = mRandom.Range(0, colors.Length);

        for (int v = 0; v < colors.Length; v++) {


            if (++ind >= colors.Length) ind = 0;

            ColorVal val = colors[ind];

            if (val.percent > rand) {

                float h, s, v2;

                Color.RGBToHSV(val.color, out h, out s, out v2);

                const float mulV = 0.3f;

                // Each HSV channel moves by up to ±tou, and tou itself lies between 0.1 and 0.3.
                float tou = mRandom.Range(0.1f, mulV);

                h += mRandom.Range(-tou, tou);

                s += mRandom.Range(-tou, tou);

                v2 += mRandom.Range(-tou, tou);

                return Color.HSVToRGB(h, s, v2);
            }
        }

        return Color.gray;
    }
}
