/*
 * Animates the "TimerUI" text by jumping a block character to a random one of six spots every 0.1
 * s, until `Close` or `SetUpText` cancels the repeating call.
 */
using UnityEngine.UI;
using UnityEngine;

public class TimerPage : Singleton<TimerPage>
{
    private GameObject _objTimerPage;
    private Text _textTimer;

    private int _nTemp;
    private string _sUpText;

    private string[] _sTimerText;

    public void StartA()
    {
        _objTimerPage = GameObject.Find("TimerUI");
        _textTimer = _objTimerPage.GetComponent<Text>();

        _sUpText = "UP";

        // Six positions: left, center and right on the first line, and the same three on a second
        // line (after "\r\n").
        _sTimerText = new string[] { "■       ", "■", "       ■", "\r\n■       ", "\r\n■", "\r\n       ■" };
    }

    public void StartShow()
    {
        InvokeRepeating("MoveTimer", 0f, 0.1f);
    }

    public void Close()
    {
        SetActive(false);
        if (IsInvoking("MoveTimer"))
            CancelInvoke("MoveTimer");
    }

    public void SetUpText()
    {
        if (IsInvoking("MoveTimer"))
            CancelInvoke("MoveTimer");

        _textTimer.text = _sUpText;
    }

    public bool GetActive()
    {
        return _objTimerPage.activeSelf;
    }

    void MoveTimer()
    {
        int _nIndex;
        // The max of `Random.Range` is exclusive, giving 0–5. It redraws until the index differs
        // from the last one, so the block always moves. `_nTemp` starts at 0, so the first pick is
        // never 0.
        do {
            _nIndex = Random.Range(0, _sTimerText.Length);
        } while (_nTemp == _nIndex);

        _nTemp = _nIndex;
        _textTimer.text = _sTimerText[_nIndex];
    }

    public void SetActive(bool _bIsActive)
    {
        _objTimerPage.SetActive(_bIsActive);
    }
}
