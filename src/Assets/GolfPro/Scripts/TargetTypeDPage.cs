/*
 * Runs the Type D target game: five objects named "Type D 0".."Type D 4" are shown at the start
 * and hidden one by one as they are hit. A shot must land on a non-transparent pixel of the
 * reference image `TargetIndex`, and its position (with y flipped) picks a target from fixed
 * screen rectangles. After five distinct hits the overlay shows CLEAR and `Proc()` returns 1.
 */
using UnityEngine.UI;
using UnityEngine;

public class TargetTypeDPage : Singleton<TargetTypeDPage>
{
    private Sprite spriteTarget;
    private GameObject _objTarget;

    private int _nTargetDownCount;
    /// <summary>
    /// Per target: 1 once hit and hidden, -1 while still showing; this keeps repeat hits from
    /// counting twice.
    /// </summary>
    private int[] _nTargetDowntArray;

    private GameObject[] _objsTarget;

    private Sprite[] _spritesWord;
    private Sprite[] _spritesTarget;

    private bool _bIsShootStart;
    private int _nRet;

    public void StartA()
    {
        _objTarget = GameObject.Find("Target Type D");
        spriteTarget = Resources.Load<Sprite>("Image/Target/TypeD/TargetIndex"); // 기준 이미지 -> sprite

        _objsTarget = new GameObject[5];
        for (int i=0; i<_objsTarget.Length; i++)
        {
            _objsTarget[i] = GameObject.Find($"Type D {i}");
        }

        _nTargetDowntArray = new int[] { -1, -1, -1, -1, -1 };
    }

    public void StartShow()
    {
        _nRet = 0;
        SetActive(true);
        _bIsShootStart = true;
        ResetTarget();
    }

    public void SetActive(bool bIsActive)
    {
        _objTarget.SetActive(bIsActive);
    }

    public bool GetActive()
    {
        return _objTarget.activeSelf;
    }

    public void Close()
    {
        SetActive(false);
    }

    private void ResetTarget()
    {
        _nTargetDownCount = 0;

        for (int i=0; i<5; i++)
        {
            _objsTarget[i].SetActive(true);
            _nTargetDowntArray[i] = -1;
        }

    }

    /// <summary>
    /// Expects y measured from the top. Anything with y below 581 is target 4, whatever x is. The
    /// other four are rectangles, checked in order; points outside them, e.g. x in 501..540 for y
    /// 581..1080, return -1.
    /// </summary>
    private int TargetIndexCheck(Vector3 vector3)
    {
        if (vector3.y < 581)
        {
            return 4;
        }
        else if(vector3.y > 580 && vector3.y <= 1080 && vector3.x > 0 && vector3.x <= 500)
        {
            return 0;
        }
        else if(vector3.y > 1080 && vector3.y <= 1580 && vector3.x > 0 && vector3.x <= 540)
        {
            return 2;
        }
        else if(vector3.y > 580 && vector3.y <= 980 && vector3.x > 540 && vector3.x <= 1080)
        {
            return 1;
        }
        else if(vector3.y > 980 && vector3.y <= 1380 && vector3.x > 620 && vector3.x <= 1080)
        {
            return 3;
        }
        else
        {
            return -1;
        }
    }

    private void DownCountChecker()
    {
        if (_nTargetDownCount == 5)
        {
            StopGame();
        }
    }

    private bool TargetCheck(Color color, Vector3 vector3)
    {
        if (color.a > 0)
        {
            // Flips y for a 1920-high frame, so it is measured from the top: a shot at (300, 1000)
            // becomes (300, 920), which is in the 580..1080, x ≤ 500 rectangle, so target 0.
            Vector3 vector = new Vector3(vector3.x, -vector3.y + 1920);
            int _nTargetIndex = TargetIndexCheck(vector);
            // Hitting a target that is already down returns false, so it is counted as a miss.
            if (_nTargetIndex > -1 && _nTargetDowntArray[_nTargetIndex] != 1)
            {
                _nTargetDowntArray[_nTargetIndex] = 1;
                _objsTarget[_nTargetIndex].SetActive(false);
                return true;
            }

            return false;
        }
        return false;
    }

    public void OnTouchEnded(float _fX, float _fY, bool show)
    {
        Vector3 vector3 = new Vector3(_fX, _fY);
        OnTouchEnded(vector3, show);
    }

    public void OnTouchEnded(Vector3 vector3, bool show)
    {
        ShootChecker(vector3, show);
    }

    public void ShootChecker(Vector3 vector3, bool show)
    {
        if (!_bIsShootStart)
            return;

        // The shot position, before the flip, is used as texture pixel coordinates in the
        // reference sprite.
        Color color = spriteTarget.texture.GetPixel((int)vector3.x, (int)vector3.y);
        if (TargetCheck(color, vector3))
        {
            PlayerData._nHitCount++;
            _nTargetDownCount++;
            if (show)
            {
                Singleton<ShotPage>.Instance.CreateShot(true, true, vector3, 0);
                SingletonA<AudioPlayer>.Instance.Play("HitG", "HitG2", false);
            }
                
        }
        else
        {
            PlayerData._nMissCount++;
            if (show)
            {
                Singleton<ShotPage>.Instance.CreateShot(true, false, vector3, 0);
                SingletonA<AudioPlayer>.Instance.Play("MissB", "MissB1", false);
            }
        }

        // Runs after every shot, so the round ends on the fifth distinct hit.
        DownCountChecker();
    }

    private void StopGame()
    {
        Singleton<OverlayPage>.Instance.SetActive(true);
        Singleton<OverlayPage>.Instance.SetText("CLEAR", 0);
        _bIsShootStart = false;
        _nRet = 1;
    }

    public int Proc()
    {
        return _nRet;
    }
}
