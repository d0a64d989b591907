/*
 * Runs the type B target game with three targets. Each target is a pair of objects found by name:
 * "Type B i" shows it standing and "Type B i+3" shows it down. A shot counts when the TargetIndex
 * mask pixel under the touch is opaque and the flipped height picks a target not yet hit, which
 * swaps its pair. StartA finds the objects once, StartShow resets the three targets and enables
 * shooting, and the third hit shows the CLEAR overlay and makes Proc return 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class TargetTypeBPage : Singleton<TargetTypeBPage>
{
    // 타겟 로드
    private Sprite spriteTarget;

    private GameObject _objTarget;
    /// <summary>
    /// Hits this round; 3 ends the game.
    /// </summary>
    private int _nTargetDownCount;
    // i는 target 번호
    private int[] _nTargetDowntArray;

    // 타겟 그룹
    private GameObject[] _objsTarget;

    // Sprite 이미지 
    private Sprite[] _spritesWord;
    private Sprite[] _spritesTarget;

    private bool _bIsShootStart;
    // 리턴 값 ( 0, 1, 2 )
    // Idle, Stop, ShotIdle
    private int _nRet;

    // 설정화면 호출될시 한번만 생성
    // 종료 시 초기화 
    public void StartA()
    {
        // Game Object
        _objTarget = GameObject.Find("Target Type B");

        // 타겟 Sprite Load
        spriteTarget = Resources.Load<Sprite>("Image/Target/TypeB/TargetIndex");

        // 타겟 그룹을 가져옴, 6 개의 타겟
        _objsTarget = new GameObject[6];
        for (int i = 0; i < _objsTarget.Length; i++)
        {
            _objsTarget[i] = GameObject.Find(string.Format("Type B {0}", i));
        }

        // Only entries 0–2 are used, one per target, with 1 marking a hit.
        _nTargetDowntArray = new int[] { -1, -1, -1, -1, -1, -1 };
    }
    // 게임을 위한 페이지를 초기화, 시작
    public void StartShow()
    {
        _nRet = 0;

        SetActive(true);

        // 슈팅 시작
        _bIsShootStart = true;

        // 타겟 초기화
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
        // target Count
        _nTargetDownCount = 0;

        // Stands every target back up and clears its hit flag.
        for (int _nIndex = 0; _nIndex < 3; _nIndex++)
        {
            _objsTarget[_nIndex].SetActive(true);
            _objsTarget[_nIndex + 3].SetActive(false);
            _nTargetDowntArray[_nIndex] = -1;
        }
    }

    /// <summary>
    /// Splits the top-origin height into three bands. The first match wins and each test also
    /// covers the next band's start, so the bands run from 0 up to 641, 641 up to 1281, and 1281 up
    /// to 1921. For example, 1000 gives 1 and 2000 gives -1.
    /// </summary>
    private int TargetIndexCheck(float _fY)
    {
        float[] _fPositions = new float[] { 0, 640f, 1280f };

        for (int i = 0; i < _fPositions.Length; i++)
        {
            if (_fPositions[i] <= _fY && _fY < _fPositions[i] + 641)
            {
                return i;
            }
        }

        return -1;
    }

    private void DownCountChecker()
    {
        if (_nTargetDownCount == 3)
        {
            StopGame();
        }
    }

    /// <summary>
    /// Unlike type A there are no sides: any opaque pixel in a target's band hits it once, using
    /// the same 1920 - y flip.
    /// </summary>
    private bool TargetCheck(Color color, Vector3 vector3)
    {
        if (color.a > 0f)
        {
            int _nTargetIndex = TargetIndexCheck(-vector3.y + 1920);

            if (_nTargetDowntArray[_nTargetIndex] != 1)
            {
                _nTargetDowntArray[_nTargetIndex] = 1;
                _objsTarget[_nTargetIndex].SetActive(false);
                _objsTarget[_nTargetIndex + 3].SetActive(true);
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }
    // x = -480 ~ 480 
    // y = -910 ~ 910 
    public void OnTouchEnded(float _fX, float _fY, bool show)
    {
        Vector3 vector3 = new Vector3(_fX, _fY, 0f);
        OnTouchEnded(vector3, show);
    }
    public void OnTouchEnded(Vector3 vector3, bool show)
    {
        // 조준
        ShootChecker(vector3, show);
    }
    public void ShootChecker(Vector3 vector3, bool show)
    {
        // Ignored before StartShow and after StopGame. GetPixel needs the mask texture to be
        // readable in Unity.
        if (!_bIsShootStart)
        {
            return;
        }

        Color color = spriteTarget.texture.GetPixel((int)vector3.x, (int)vector3.y);
        if (TargetCheck(color, vector3))
        {
            // 타겟을 맞춤
            PlayerData._nHitCount++;

            // 카운트 증가
            _nTargetDownCount++;
            // 슈팅 시각화
            if (show)
            {
                ShotPage.Instance.CreateShot(true, true, vector3, 0);
                SingletonA<AudioPlayer>.Instance.Play("HitG", "HitG2");
            }
        }
        else
        {
            PlayerData._nMissCount++;
            // 슈팅 시각화
            if (show)
            {
                ShotPage.Instance.CreateShot(true, false, vector3, 0);
                SingletonA<AudioPlayer>.Instance.Play("MissB", "MissB1");
            }
        }
        // Run after every shot, so the third hit ends the game at once.
        DownCountChecker();
    }
    // 게임 종료
    // 오버레이 팝업 생성
    // 게임 끝 사운드 플레이
    private void StopGame()
    {
        // fade 생성
        // 플레이 종료 사운드
        OverlayPage.Instance.SetActive(true);
        OverlayPage.Instance.SetText("CLEAR", 0);

        // Later shots are ignored, and Proc reports 1.
        _bIsShootStart = false;

        _nRet = 1;
    }
    public int Proc()
    {
        return _nRet;
    }
}
