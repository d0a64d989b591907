/*
 * Runs the Type C target game: six targets tagged "TypeC", three in an upper row (0–2) and three
 * in a lower row (3–5). A shot counts only if the reference image `TargetIndex` has a
 * non-transparent pixel at the shot point and the point falls in an upright target's column. A hit
 * swaps in a "down" sprite and moves the target; after six hits `Proc()` returns 1.
 */
using UnityEngine.UI;
using UnityEngine;

public class TargetTypeCPage : Singleton<TargetTypeCPage>
{
    private Sprite spriteTarget;
    private GameObject _objTarget;

    /// <summary>
    /// Counts hits in the current round; it reaches 6 only when every target is down, because a
    /// repeat hit on a down target isn't counted.
    /// </summary>
    private int _nTargetDownCount;
    /// <summary>
    /// Per target: 1 once the target is down, -1 while it is up.
    /// </summary>
    private int[] _nTargetDowntArray;
    /// <summary>
    /// `_nUpArray[i] == i` marks slot i as an upper-row target and `_nDownArray[i] == i` as a
    /// lower-row one; `TargetCheck` uses this to match a shot's row.
    /// </summary>
    private int[] _nUpArray;
    private int[] _nDownArray;

    /// <summary>
    /// Row 0 holds each target's x position. In row 1, entry 0 is the upper-row y, entry 1 the
    /// lower-row y, entry 2 the upper-row y after a hit and entry 3 the lower-row y after a hit.
    /// </summary>
    private float[,] _fTargetCPosition
        = new float[,] {
            { 153, 417, 681, 403, 667, 931 },
            { -180.5f, -824.5f, -423.5f, -1066.5f, 0, 0 }
        };

    private GameObject[] _objsTarget;
    private Transform[] _transTarget;
    private Image[] _imgsTarget;

    private Sprite _spritesUpPlain;
    private Sprite[] _spritesDownFace;

    private bool _bIsShootStart;
    private int _nRet;

    private void TargetImageSetup()
    {
        _spritesUpPlain = Resources.Load<Sprite>("Image/Target/TypeC/UP");
        _spritesDownFace = new Sprite[4];

        for(int i = 0; i < 4; i++)
        {
            _spritesDownFace[i] = Resources.Load<Sprite>($"Image/Target/TypeC/DOWN_{i + 1}");
        }
    }

    public void StartA()
    {
        _objTarget = GameObject.Find("Target Type C");
        spriteTarget = Resources.Load<Sprite>("Image/Target/TypeC/TargetIndex"); // 기준 이미지 -> sprite
        TargetImageSetup();

        // The code indexes six entries by position, so the scene must contain six "TypeC"-tagged
        // objects, and the search order sets which object is target i.
        _objsTarget = GameObject.FindGameObjectsWithTag("TypeC");

        _transTarget = new Transform[_objsTarget.Length];
        _imgsTarget = new Image[_objsTarget.Length];
        for(int i = 0; i < _objsTarget.Length; i++)
        {
            _transTarget[i] = _objsTarget[i].transform;
            _imgsTarget[i] = _objsTarget[i].GetComponent<Image>();
        }

        _nTargetDowntArray = new int[] { -1, -1, -1, -1, -1, -1 };
        _nUpArray = new int[] { -1, -1, -1, -1, -1, -1 };
        _nDownArray = new int[] { -1, -1, -1, -1, -1, -1 };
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

        for (int i = 0; i < 6; i++)
        {
            _nTargetDowntArray[i] = -1;
            _nUpArray[i] = -1;
            _nDownArray[i] = -1;
            _imgsTarget[i].sprite = _spritesUpPlain;

            if (i < 3)
            {
                // Upper-row targets get y `_fTargetCPosition[1,0]` and are marked in `_nUpArray`;
                // lower-row targets use `[1,1]` and `_nDownArray`.
                _transTarget[i].localPosition = 
                    new Vector3(_fTargetCPosition[0, i], _fTargetCPosition[1, 0]);
                _nUpArray[i] = i;
            }
            else
            {
                _transTarget[i].localPosition = 
                    new Vector3(_fTargetCPosition[0, i], _fTargetCPosition[1, 1]);
                _nDownArray[i] = i;
            }
        }

    }

    /// <summary>
    /// The input y picks the row (above 1280 is the upper row), and each hit zone is 144 wide
    /// starting at `_fX[i]`, which is the target's x minus 72, so the zone is centered on the
    /// target. Example: (400, 1500) is in the upper row and in 345..489, so the result is 1.
    /// </summary>
    private int TargetIndexCheck(Vector3 vector3)
    {
        float[] _fX = new float[] { 81, 345, 609, 331, 595, 859 };

        for (int i = 0; i < _fX.Length; i++)
        {
            if (vector3.y > 1280)
            {
                if (_fX[i] <= vector3.x && vector3.x <= _fX[i] + 144 && i < 3)
                {
                    return i;
                }
            }
            else
            {
                if (_fX[i] <= vector3.x && vector3.x <= _fX[i] + 144 && i > 2)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    private void DownCountChecker()
    {
        if (_nTargetDownCount == 6)
        {
            StopGame();
        }
    }

    private bool TargetCheck(Color color, Vector3 vector3)
    {
        // A transparent pixel in the reference image always counts as a miss, whatever the column.
        if (color.a > 0)
        {
            int _nTargetIndex = TargetIndexCheck(vector3);
            if (vector3.y > 1280)
            {
                if (_nTargetIndex > -1)
                {
                    if (_nTargetDowntArray[_nTargetIndex] != 1 && _nUpArray[_nTargetIndex] == _nTargetIndex)
                    {
                        _nTargetDowntArray[_nTargetIndex] = 1;
                        _imgsTarget[_nTargetIndex].sprite = _spritesDownFace[_nTargetIndex];
                        _transTarget[_nTargetIndex].localPosition
                            = new Vector3(
                                _fTargetCPosition[0, _nTargetIndex],
                                _fTargetCPosition[1, 2]);
                        return true;
                    }
                    return false;
                }
                return false;
            }
            else
            {
                if (_nTargetIndex > -1)
                {
                    if (_nTargetDowntArray[_nTargetIndex] != 1 && _nDownArray[_nTargetIndex] == _nTargetIndex)
                    {
                        _nTargetDowntArray[_nTargetIndex] = 1;
                        _imgsTarget[_nTargetIndex].sprite 
                            = _spritesDownFace[_nTargetIndex > 3 ? _nTargetIndex-2 : _nTargetIndex];
                        _transTarget[_nTargetIndex].localPosition
                            = new Vector3(
                                _fTargetCPosition[0, _nTargetIndex],
                                _fTargetCPosition[1, 3]);
                        return true;
                    }
                    return false;
                }
                return false;
            }       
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

        // The shot position is used directly as texture pixel coordinates in the reference sprite.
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

        // Runs after every shot, so the round ends on the shot that downs the sixth target.
        DownCountChecker();
    }

    private void StopGame()
    {
        Singleton<OverlayPage>.Instance.SetActive(true);
        Singleton<OverlayPage>.Instance.SetText("CLEAR", 0);
        _bIsShootStart = false;
        // `Proc()` returns this value, so callers polling it see 1 once the round is cleared;
        // `StartShow` resets it to 0.
        _nRet = 1;
    }

    public int Proc()
    {
        return _nRet;
    }
}
