/*
 * Singleton that maps PoliceManager.me.Stars onto the row of PoliceStarUI children. Start numbers
 * the children and hands them the sprites. Update forwards each frame to every star's _Update. The
 * public methods show, hide, fade or stop blinking stars as the police level changes, and the
 * panel Image is shown only while stars are displayed.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarsManager : MonoBehaviour
{
    public Sprite EmptyStarImage;
    public Sprite FullStarImage;

    public static StarsManager me;
    private PoliceStarUI[] _starsUI;
    private Image _starsPanel;
    private float _lastTimeupdate;

    private void Awake()
    {
        me = this;
    }

    private void Start()
    {
        _starsPanel = GetComponent<Image>();
        _starsPanel.enabled = false;
        // Children without a PoliceStarUI get no number. With five children where the second lacks
        // one, stars are numbered 1 to 4 and the array shrinks to 4.
        _starsUI = new PoliceStarUI[transform.childCount];
        var count = 0;
        for (var i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            if (!child)
            {
                continue;
            }

            var ui = child.GetComponent<PoliceStarUI>();
            if (!ui)
            {
                continue;
            }

            _starsUI[count] = ui;
            _starsUI[count].starNumber = count + 1;
            _starsUI[count].FullStarImage = FullStarImage;
            _starsUI[count].EmptyStarImage = EmptyStarImage;
            count++;
        }

        System.Array.Resize(ref _starsUI, count);
    }

    private void OnEnable()
    {
        // On the first enable this runs before Start, while _starsUI is still null, so
        // UpdateScaleAllStars returns early.
        UpdateScaleAllStars();
    }

    private void Update()
    {
        foreach (var t in _starsUI)
        {
            t._Update();
        }
    }

    // Изменение количества звезд(Показ новых/скрытие неактивных)
    public void OnChangeStars()
    {
        if (PoliceManager.me.Stars == 0)
        {
            DisableAllStars();
            return;
        }

        _starsPanel.enabled = true;
        for (var i = 0; i < _starsUI.Length; i++)
        {
            if (!_starsUI[i].gameObject.activeSelf)
            {
                _starsUI[i].gameObject.SetActive(true);
            }

            if (i < PoliceManager.me.Stars)
            {
                // The object was activated just above, so activeSelf is true and the star always
                // appears with animation.
                _starsUI[i].EnDisableStar(true, _starsUI[i].gameObject.activeSelf);
            }
            else
            {
                // Stars beyond the count stay active and animate hiding; with Stars 2 of 5, stars
                // 1-2 appear and 3-5 hide.
                _starsUI[i].EnDisableStar(false, true);
            }
        }
    }


    public void DisableAllStars()
    {
        if (_starsUI == null || _starsUI.Length < 1)
        {
            return;
        }

        foreach (var i in _starsUI)
        {
            i.ChangeFadeStar(false);
            // Unfade first, then hide instantly, which also deactivates each star.
            i.EnDisableStar(false, false);
        }

        _starsPanel.enabled = false;
    }

    public void FadeAllStars()
    {
        if (_starsUI == null || _starsUI.Length < 1)
        {
            return;
        }

        for (var i = 0; i < _starsUI.Length; i++)
        {
            // Only the first Stars stars fade; with Stars 3, indices 0 to 2 fade.
            if (PoliceManager.me.Stars <= i)
            {
                return;
            }

            _starsUI[i].ChangeFadeStar(true);
        }
    }

    // Гасим мигание звезды после завершения
    public void DisableBlinkingStar()
    {
        var nowStarId = PoliceManager.me.Stars;
        // The highest shown star is at index Stars - 1; a count of 0 or one above the array length
        // is ignored.
        if (nowStarId < 1 || _starsUI.Length < nowStarId)
        {
            return;
        }

        var star = _starsUI[nowStarId - 1];
        if (!star)
        {
            return;
        }

        star.DisableBlinking(true);
    }

    // Обновление масштабов звезд
    private void UpdateScaleAllStars()
    {
        if (_starsUI == null || _starsUI.Length < 1)
        {
            return;
        }

        foreach (var star in _starsUI)
        {
            star.UpdateScale();
        }
    }
}
