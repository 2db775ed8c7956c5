/*
 * Drives one police-wanted star icon through Animator states named StarAppearing, StarHiding,
 * StarEnable, StarDisable, StarBlinking and StarNormalizeSize. StarsManager gives it a 1-based
 * starNumber and both sprites, then shows, hides, fades and blinks it. The current sprite records
 * the state: the full sprite means shown and the empty sprite means hidden. Animated transitions
 * start only when that sprite has to change. Without animation, the star switches at once and its
 * scale is normalized after that frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PoliceStarUI : MonoBehaviour
{
    public Animator anim;
    public Image image;
    public Sprite EmptyStarImage;
    public Sprite FullStarImage;
    public int starNumber;

    private float _lastTimeUpdateStar;
    /// <summary>
    /// Fixed color set by ChangeFadeStar(true); startColor, captured in Awake, restores the image
    /// afterwards.
    /// </summary>
    private readonly Color fadeColor = new Color(0.45f, 0.45f, 0.45f, 0.63f);
    private Color startColor;
    private bool isFaded;

    private void Awake()
    {
        anim = GetComponent<Animator>();
        image = GetComponent<Image>();
        // Hidden from the start; StarsManager.OnChangeStars activates the object before calling
        // EnDisableStar, which returns early on inactive objects.
        gameObject.SetActive(false);

        if (image)
        {
            startColor = image.color;
        }
    }

    public void _Update()
    {
        // Called every frame by StarsManager.Update. Stars above the current count return at once.
        // The others blink while SecInHide2SubStar minus PointsToSubStar is below 5; for example,
        // 12 and 8 give 4, so blinking starts.
        if (PoliceManager.me.Stars < starNumber)
        {
            return;
        }

        if (PoliceManager.me.SecInHide2SubStar - PoliceManager.me.PointsToSubStar < 5 && PoliceManager.me.Stars > 0)
        {
            // The state check keeps Play from restarting the clip every frame.
            if (!anim.GetCurrentAnimatorStateInfo(0).IsName("StarBlinking"))
            {
                anim.Play("StarBlinking");
            }
        }
    }

    public void ChangeFadeStar(bool isFadeColor)
    {
        if (!image)
        {
            return;
        }

        if (isFadeColor)
        {
            isFaded = true;
            image.color = fadeColor;
        }
        else
        {
            image.color = startColor;
            isFaded = false;
        }
    }

    public void EnDisableStar(bool enable, bool needAnim)
    {
        if (!image)
        {
            return;
        }

        if (!anim)
        {
            return;
        }


        if (!gameObject.activeSelf)
        {
            return;
        }

        // Увеличиваем звезду(Предварительно переключаем на полную звезду)
        if (enable)
        {
            if (isFaded)
            {
                isFaded = false;
                // A faded star still holds the full sprite; swapping to empty makes the check
                // below see a change, so StarAppearing replays after unfading.
                if (image.sprite == FullStarImage)
                {
                    image.sprite = EmptyStarImage;
                }

                ChangeFadeStar(false);
            }
         

            if (image.sprite != FullStarImage)
            {
                image.sprite = FullStarImage;
                if (needAnim)
                {
                    if (!anim.GetCurrentAnimatorStateInfo(0).IsName("StarAppearing"))
                    {
                        anim.Play("StarAppearing");
                    }
                }
            }

            // Если не нужна анимация - мгновенно выполняем включение и увеличение
            if (!needAnim)
            {
                gameObject.SetActive(true);
                image.sprite = FullStarImage;
                anim.Play("StarEnable");
                // StarNormalizeSize is played at the end of the frame, after StarEnable has been
                // applied.
                StartCoroutine(UpdateScaleWithDelay());
            }
        }

        // Убавляем звезду(Предварительно переключаем на пустую звезду)
        else
        {
            if (image.sprite != EmptyStarImage)
            {
                image.sprite = EmptyStarImage;
                if (needAnim)
                {
                    if ((!anim.GetCurrentAnimatorStateInfo(0).IsName("StarHiding")) ||
                        (!anim.GetCurrentAnimatorStateInfo(0).IsName("StarBlinking")))
                    {
                        anim.Play("StarHiding");
                    }
                }
            }

            // Если не нужна анимация - мгновенно выполняем выключение и сброс состояния
            if (!needAnim)
            {
                anim.Play("StarDisable");
                image.sprite = EmptyStarImage;
                gameObject.SetActive(false);
            }
        }
    }

    public IEnumerator UpdateScaleWithDelay()
    {
        yield return new WaitForEndOfFrame();
        UpdateScale();
    }

    public void UpdateScale()
    {
        if (anim.gameObject.activeSelf)
        {
            anim.Play("StarNormalizeSize");
        }
    }

    public void DisableBlinking(bool isEnabled)
    {
        // Acts only while the blink clip plays; isEnabled decides whether the star settles shown
        // or hidden.
        if (!anim.GetCurrentAnimatorStateInfo(0).IsName("StarBlinking"))
        {
            return;
        }

        anim.Play(isEnabled ? "StarEnable" : "StarDisable");
        StartCoroutine(UpdateScaleWithDelay());
    }
}
