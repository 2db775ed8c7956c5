/*
 * Counts toward a target for a mission and shows progress either as popups or as a ProgressUI
 * copy. Init starts the count and sets up the display, and Add, Remove and SetCurrentCount change
 * it. Update sends COUNTER_FINISH to the parent FSM and invokes _finishEvent the first time the
 * count equals the target after Init.
 */
using UnityEngine;
using UnityEngine.Events;

public class Mis_Counter : MonoBehaviour
{
    [SerializeField] private int _targetCount;
    [SerializeField] private int _currentCount;
    [SerializeField] private CounterShow _counterShow;
    [SerializeField] private ProgressUI _progressUi;
    [SerializeField] private UnityEvent _finishEvent;
    [SerializeField] private bool _isShow = true;
    private int _startCount;
    [SerializeField] private string _message;

    public enum CounterShow
    {
        Message,
        Progress
    }

    private bool _isStarted;

    void Awake()
    {
        var tmp = _counterShow;
    }

    void Update()
    {
        if (_isStarted)
        {
            // Only exact equality finishes, and only once per Init; SetCurrentCount can jump past
            // the target without triggering it.
            if (_currentCount == _targetCount)
            {
                GetComponentInParent<PlayMakerFSM>().Fsm.Event("COUNTER_FINISH");
                _isStarted = false;
                if (_finishEvent != null)
                {
                    _finishEvent.Invoke();
                }
            }
        }
    }

    public void SetCurrentCount(int currentCount)
    {
        _currentCount = currentCount;
        if (_counterShow == CounterShow.Progress)
        {
            _progressUi.Change(_currentCount);
        }
    }

    public void Init(int targetCount, int startCount, string message)
    {
        _targetCount = targetCount;
        _message = message;
        _startCount = startCount;
        _currentCount = startCount;
        _isStarted = true;
        if (!_isShow)
        {
            return;
        }

        if (_counterShow == CounterShow.Progress)
        {
            // The serialized ProgressUI acts as a template: a copy is parented here and replaces
            // the field, so later Change calls reach the copy.
            _progressUi = GameObject.Instantiate(_progressUi);
            _progressUi.transform.SetParent(transform);
            _progressUi.gameObject.SetActive(true);
            // The bar's maximum is the larger of target and start, so counting down from 10 to 0
            // uses 10 as the maximum.
            if (targetCount > startCount)
            {
                _progressUi.Init(targetCount, message);
                _progressUi.Change(startCount);
            }
            else
            {
                _progressUi.Init(startCount, message);
                _progressUi.Change(startCount);
            }
        }
    }

    public void Add()
    {
        _currentCount++;
        if (!_isShow)
        {
            return;
        }

        if (_counterShow == CounterShow.Message)
        {
            // Message mode shows the message with current and target counts as a popup.
            GameUI.me.ShowPopup("#[" + _message + "] " + _currentCount + "/" + _targetCount, 1, true);
            return;
        }

        _progressUi.Change(_currentCount);
    }

    public void Remove()
    {
        _currentCount--;
        if (!_isShow)
        {
            return;
        }

        // In message mode, nothing is shown once the count reaches zero or below.
        if (_currentCount > 0 && _counterShow == CounterShow.Message)
        {
            GameUI.me.ShowPopup("#[" + _message + "] " + _currentCount, 1, true);
            return;
        }

        if (_counterShow == CounterShow.Message)
        {
            return;
        }

        _progressUi.Change(_currentCount);
    }
}
