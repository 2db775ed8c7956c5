/*
 * Full-screen loading overlay with a fading black cover. StartLoad starts the Fade coroutine,
 * which darkens the screen and reveals a random loading picture. It then sets canLoadScenes and
 * waits for scene, ground and map loading. Finally it fades the picture away and destroys itself.
 * SetFade and the two polling helpers step the static fadeState, and Update turns that state into
 * the cover's alpha over 1200 ms.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Loading : MonoBehaviour
{
    internal static Loading me;

    internal bool canLoadScenes;

    bool wasDone;

    public Image backGound;
    public RawImage img;
    public Image over;

    internal enum FadeState { Unfaded, Faded, MoveToFade, MoveToUnfade }
    internal static FadeState fadeState = FadeState.Unfaded;

    public GameObject loadingPrefab;

    internal static bool wasStarted = false;

    public Texture[] Textures;

    float fadeShowTime = 0;

    public Sprite[] removeAfterLoad;

    private void Awake()
    {
        me = this;
        loadingFinish = 0;
        over.color = new Color(over.color.r, over.color.g, over.color.b, 1);

        if (Textures.Length != 0)
            img.texture = Textures[mRandom.Range(0, Textures.Length)];

        img.gameObject.SetActive(false);
        transform.GetChild(0).gameObject.SetActive(false);
        backGound.gameObject.SetActive(false);
        SpawnPos.camNearOfPlayerHome.gameObject.SetActive(true);

        // Update stays off until StartLoad, so no fade runs before loading begins.
        enabled = false;
    }

    public void StartLoad()
    {
        // Debug builds skip the screen: it is destroyed and the menu is closed at once.
        if (Debug.isDebugBuild)
        {
            /* Instantinate не работает в дебаге */
            DestoryIfExists();
            if (MenuEsc.me) MenuEsc.me.BackToGame();
            return;
        }

        me.transform.SetParent(GameUI.me.rectUI);
        me.transform.SetSiblingIndex(MenuEsc.me.transform.GetSiblingIndex() + 1);
        StartCoroutine(Fade());
        enabled = true;
    }

    void OnDestroy()
    {
        loadingFinish = nTime.Ms;
        me = null;
        // Unloads the textures behind the listed sprites so they are released once loading is
        // over.
        if (removeAfterLoad != null)
        {
            foreach (var rm in removeAfterLoad)
            {
                if (rm && rm.texture) Resources.UnloadAsset(rm.texture);
            }
        }
        removeAfterLoad = null;

    }

    internal static void DestoryIfExists()
    {
        if (me)
        {
            SpawnPos.camNearOfPlayerHome.gameObject.SetActive(false);
            Destroy(me.gameObject);
        }
        loadingFinish = nTime.Ms;
        me = null;
    }

    void Update()
    {
        // Kept last among its siblings every frame so the cover draws above anything added later.
        if (over) over.transform.SetAsLastSibling();
        transform.SetAsLastSibling();

        if (fadeState == FadeState.Faded || fadeState == FadeState.Unfaded) return;

        float movingSpeed = 1200f;

        float fadeProgress = (nTime.Ms - fadeShowTime) / movingSpeed;
        float scaleSide = Mathf.Clamp01(fadeProgress);

        if (fadeState == FadeState.MoveToFade)
        {
            if (fadeProgress > 1f)
            {
                fadeState = FadeState.Faded;
                nTime.UpTimeScale();
            }
        }
        else if (fadeState == FadeState.MoveToUnfade)
        {
            // Unfading runs the same curve backwards.
            scaleSide = 1f - scaleSide;
            if (fadeProgress > 1f) fadeState = FadeState.Unfaded;
        }

        over.gameObject.SetActive(fadeState != FadeState.Unfaded);

        // Alpha follows progress to the power 0.3, so halfway through (600 ms) it is already about
        // 0.81; values above 0.99 snap to 1.
        float scaleAmount = (float)Math.Pow(Mathf.Clamp01(scaleSide), 0.3f);
        if (scaleAmount > 0.99f) scaleAmount = 1f;
        over.color = new Color(0, 0, 0, scaleAmount);
    }

    float loadVal = 0;
    float initVal = 0;

    float loadScene = 0f;

    int UpCount = 5;

    IEnumerator Fade()
    {
        float fadeSpeed = 1f;

        transform.GetChild(0).gameObject.SetActive(true);
        while (!isFaded_MoveToFadeIfNot(fadeSpeed)) yield return null;

        img.gameObject.SetActive(true);
        backGound.gameObject.SetActive(true);

        if (MenuEsc.me) MenuEsc.me.gameObject.SetActive(false);

        SetFade(false, fadeSpeed, 1);
        while (!isUnFaded_MoveToUnFadeIfNot(fadeSpeed)) yield return null;

        /* Сначала ждём пока загрузятся обычгые сцены, потом пока ГРУНт и тогда используем совместимый спавн */
        canLoadScenes = true;

        var initMs = nTime.Ms;
        /* ТЕПЕРЬ НАДО ПРИМИТИВНО ЖДАТь пока ГРУНТ проходит все циклы */
        bool waitAll = true;
        while (waitAll)
        {
            // For the first 3000 ms it only waits. After that it keeps waiting while scenes are
            // busy, while the ground loader has not loaded everything, or while the map loader is
            // still skipping updates or cannot load controls.
            if (nTime.Ms - initMs > 3000)
            {
                waitAll = Scenes.nowBusy() || nTime.Ms - initMs < 500;

                if (GroundLoader.me)
                {
                    GroundLoader.me.CamWasMovedFar();
                    waitAll = waitAll || !GroundLoader.isAllLoaded;
                }

                if (MapProLoader.me && !waitAll)
                {
                    waitAll = MapProLoader.skipUpdatesAfterCamMove_InstanciateBug >= 0 || !MapProLoader.canControlsLoad();
                }
            }
            if (waitAll) yield return null;
        }

        while (!isFaded_MoveToFadeIfNot(fadeSpeed)) yield return null;

        img.gameObject.SetActive(false);
        backGound.gameObject.SetActive(false);
        SpawnPos.camNearOfPlayerHome.gameObject.SetActive(false);

        while (!isUnFaded_MoveToUnFadeIfNot(fadeSpeed * 1.5f)) yield return null;

        // Destroying the object runs OnDestroy, which stamps loadingFinish and clears me.
        Destroy(gameObject);
    }

    public void SetFade(bool needFade, float set_scaleFadeSpeed = 1f, float set_scaleUnfadeSpeed = 1f)
    {
        if (needFade)
        {
            // A request is ignored when the cover is already faded or already fading that way, so
            // repeated calls do not restart fadeShowTime.
            if (fadeState == FadeState.Unfaded || fadeState == FadeState.MoveToUnfade)
            {
                fadeShowTime = nTime.Ms;
                fadeState = FadeState.MoveToFade;
                nTime.UpTimeScale();
            }
        }

        if (!needFade)
        {
            if (fadeState == FadeState.Faded || fadeState == FadeState.MoveToFade)
            {
                fadeShowTime = nTime.Ms;
                fadeState = FadeState.MoveToUnfade;
                over.sprite = null;
                nTime.UpTimeScale();
            }
        }

        Debug.Log("LOADING change fade state: " + fadeState);
    }

    /// <summary>
    /// Fade polls this every frame. It returns true once the cover is fully faded and otherwise
    /// starts the fade if it is not already running; it needs me to be set.
    /// </summary>
    internal static bool isFaded_MoveToFadeIfNot(float fadeSpeed = 1f)
    {
        if (fadeState == FadeState.Faded) return true;
        if (fadeState != FadeState.MoveToFade)
        {
            me.SetFade(true, fadeSpeed);
        }
        return false;
    }

    internal static bool isUnFaded_MoveToUnFadeIfNot(float unfadeSpeed = 1f)
    {
        if (fadeState == FadeState.Unfaded) return true;
        if (fadeState != FadeState.MoveToUnfade)
        {
            me.SetFade(false, unfadeSpeed);
        }
        return false;
    }

    /// <summary>
    /// Millisecond stamp of when the loading screen was removed; Awake resets it to 0 while a
    /// screen exists.
    /// </summary>
    public static float loadingFinish = 10f;
}
