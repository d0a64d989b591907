/*
 * Runs the type A target game. Six plates, each on its own fixed row, are split at random between
 * a left and a right column. A shot that lands on an upright plate knocks it down by flipping it
 * to the other column with its face sprite. A hit is first tested against the alpha of the
 * TargetIndex mask texture at the touch pixel; the row then comes from the height and the side
 * from x. StartA loads sprites and finds the plates once, StartShow reshuffles and enables
 * shooting, and once all six are down StopGame shows the CLEAR overlay and Proc starts returning
 * 1.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TargetTypeAPage : Singleton<TargetTypeAPage>
{
    // 타겟 로드
    private Sprite spriteTarget;

    /// <summary>
    /// Root object toggled by SetActive; the plates themselves are found separately by tag.
    /// </summary>
    private GameObject _objTarget;
    // 타겟 순서 저장
    private int[] _nTargetIndexArray;
    /// <summary>
    /// Plates hit this round; reaching 6 ends the game.
    /// </summary>
    private int _nTargetDownCount;
    //_nLeftTargetArray[i] == -1 이면 해당 index 에 타겟이 없는 것임
    // i는 target 번호
    private int[] _nLeftTargetArray;
    /// <summary>
    /// Same convention as the left array, for the right column: entry i equals i when plate i
    /// starts on the right, and -1 otherwise.
    /// </summary>
    private int[] _nRightTargetArray;
    /// <summary>
    /// 1 once plate i has been hit this round, -1 otherwise, so each plate scores only once.
    /// </summary>
    private int[] _nTargetDowntArray;

    /// <summary>
    /// Row 0 holds the x of the left (395) and right (670) columns. Row 1 holds each plate's fixed
    /// y, indexed by plate number.
    /// </summary>
    private float[,] _fTargetAPosition = new float[,]{
        // x : 395, 670, 0, 0, 0, 0
        {395, 670, 0, 0, 0, 0},
        // y : -276, -497, -717, -939, -1158, -1381
        {-276, -497, -717, -939, -1158, -1381}};

    // 타겟 그룹
    private GameObject[] _objsTarget;
    /// <summary>
    /// Cached from _objsTarget in the same order, so plate number i means the i-th tagged object
    /// found.
    /// </summary>
    private Transform[] _transTarget;// position 저장용
    private Image[] _imgsTarget;

    // Sprite 이미지 
    // left, left, left, right, right, right
    // 방향, 인덱스 = 6
    private Sprite[] _spritesLeftFace, _spritesRightFace;
    private Sprite[] _spritesLeftPlain, _spritesRightPlain;

    private bool _bIsShootStart;
    // 리턴 값 ( 0, 1, 2 )
    // Idle, Stop, ShotIdle
    private int _nRet;
    
    /// <summary>
    /// Loads six sprites for each of the four face/plain and left/right sets; array index i maps to
    /// file suffix i + 1.
    /// </summary>
    private void TargetImageSetup()
    {
        _spritesLeftFace = new Sprite[6];
        _spritesRightFace = new Sprite[6];
        _spritesLeftPlain = new Sprite[6];
        _spritesRightPlain = new Sprite[6];

        for (int i = 0; i < 6; i++)
        {
            _spritesLeftFace[i] = Resources.Load<Sprite>(string.Format("Image/Target/TypeA/Face Plate/Target-A-Plate-Left-{0}", i + 1));
            _spritesRightFace[i] = Resources.Load<Sprite>(string.Format("Image/Target/TypeA/Face Plate/Target-A-Plate-Right-{0}", i + 1));
            _spritesLeftPlain[i] = Resources.Load<Sprite>(string.Format("Image/Target/TypeA/Plain Plate/Target-A-Plate-Left-{0}", i + 1));
            _spritesRightPlain[i] = Resources.Load<Sprite>(string.Format("Image/Target/TypeA/Plain Plate/Target-A-Plate-Right-{0}", i + 1));
        }
    }

    // 설정화면 호출될시 한번만 생성
    // 종료 시 초기화 
    public void StartA()
    {
        // Game Object
        _objTarget = GameObject.Find("Target Type A");

        // 타겟 Sprite Load
        spriteTarget = Resources.Load<Sprite>("Image/Target/TypeA/TargetIndex");

        // Setup Image
        TargetImageSetup();

        // Tag = TypeA 인 오브젝트들을 가져옴
        // 타겟 그룹을 가져옴, 6 개의 타겟
        _objsTarget = GameObject.FindGameObjectsWithTag("TypeA");
        // Everything below indexes plates 0–5, so at least six objects must carry the TypeA tag.
        _transTarget = new Transform[_objsTarget.Length];
        _imgsTarget = new Image[_objsTarget.Length];
        for (int _nIndex = 0; _nIndex < _objsTarget.Length; _nIndex++)
        {
            _transTarget[_nIndex] = _objsTarget[_nIndex].transform;
            _imgsTarget[_nIndex] = _objsTarget[_nIndex].GetComponent<Image>();
        }

        // Filled with -1 here and rebuilt by ResetTarget on each StartShow.
        _nLeftTargetArray = new int[]{-1, -1, -1, -1, -1, -1};
        _nRightTargetArray = new int[]{-1, -1, -1, -1, -1, -1};
        _nTargetDowntArray = new int[]{-1, -1, -1, -1, -1, -1};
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
        // Seeded from the clock, so each StartShow gives a new layout.
        System.Random rand = new System.Random((int)System.DateTime.Now.Ticks);

        // 배열을 만듬 (값 => 현재 순서)
        _nTargetIndexArray = Enumerable.Range(0, 6).ToArray();

        // target Count
        _nTargetDownCount = 0;

        int randA, tempA;
        // Each position is swapped with a random one of all six, and the three state arrays are
        // cleared in the same pass.
        for (int _nIndex = 0; _nIndex < 6; _nIndex++)
        {
            randA = rand.Next(6);
            tempA = _nTargetIndexArray[_nIndex];
            _nTargetIndexArray[_nIndex] = _nTargetIndexArray[randA];
            _nTargetIndexArray[randA] = tempA;

            _nLeftTargetArray[_nIndex] = -1;
            _nRightTargetArray[_nIndex] = -1;
            _nTargetDowntArray[_nIndex] = -1;
        }

        // The first three shuffled numbers go to the left column and the rest to the right. A
        // plate keeps its own row; only its column changes. For example, order 4,1,5,0,2,3 puts
        // plates 4, 1 and 5 at x 395 and plates 0, 2 and 3 at x 670, all plain.
        for (int _nIndex = 0; _nIndex < 6; _nIndex++)
        {
            int _nTargetIndex = _nTargetIndexArray[_nIndex];

            if (_nIndex < 3)
            {
                _nLeftTargetArray[_nTargetIndex] = _nTargetIndex;
                _transTarget[_nTargetIndex].localPosition = new Vector3(_fTargetAPosition[0, 0], _fTargetAPosition[1, _nTargetIndex]);
                _imgsTarget[_nTargetIndex].sprite = _spritesLeftPlain[_nTargetIndex];
            }
            else
            {
                _nRightTargetArray[_nTargetIndex] = _nTargetIndex;
                _transTarget[_nTargetIndex].localPosition = new Vector3(_fTargetAPosition[0, 1], _fTargetAPosition[1, _nTargetIndex]);
                _imgsTarget[_nTargetIndex].sprite = _spritesRightPlain[_nTargetIndex];
            }
        }
        _nTargetIndexArray = null;
    }

    /// <summary>
    /// Maps a top-origin height to a row. Each row starts at the listed value and spans 144 pixels,
    /// inclusive. For example, 520 falls in 425–569 and gives row 1, while 390 lies between rows
    /// and gives -1.
    /// </summary>
    private int TargetIndexCheck(float _fY)
    {
        float[] _fPositions = new float[] { 204f, 425f, 645f, 867, 1086, 1309 };

        for (int i = 0; i < _fPositions.Length; i++)
        {
            if (_fPositions[i] <= _fY && _fY <= _fPositions[i] + 144)
            {
                return i;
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

    /// <summary>
    /// A shot scores only if it hits an opaque mask pixel in a valid row, on a plate not already
    /// down, on the side where that plate stands. x above 540 counts as the right half, otherwise
    /// left. The y is flipped as 1920 - y to match the top-origin rows, so a touch at y 1400
    /// becomes 520, row 1.
    /// </summary>
    private bool TargetCheck(Color color, Vector3 vector3)
    {
        if (color.a > 0f)
        {
            int _nTargetIndex = TargetIndexCheck(-vector3.y + 1920);

            if (vector3.x > 540)
            {
                if (_nTargetIndex > -1)
                {
                    if (_nTargetDowntArray[_nTargetIndex] != 1)
                    {
                        // A hit plate on the right moves to the left column and gets the left face
                        // sprite; the branch below mirrors this for the left side.
                        if (_nRightTargetArray[_nTargetIndex] == _nTargetIndex)
                        {
                            _nTargetDowntArray[_nTargetIndex] = 1;
                            _imgsTarget[_nTargetIndex].sprite = _spritesLeftFace[_nTargetIndex];
                            _transTarget[_nTargetIndex].localPosition = new Vector3(_fTargetAPosition[0, 0], _fTargetAPosition[1, _nTargetIndex]);

                            // 타겟을 맞춤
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
                else
                {
                    return false;
                }
            }
            else
            {
                if (_nTargetIndex > -1)
                {
                    if (_nTargetDowntArray[_nTargetIndex] != 1)
                    {
                        if (_nLeftTargetArray[_nTargetIndex] == _nTargetIndex)
                        {
                            _nTargetDowntArray[_nTargetIndex] = 1;
                            _imgsTarget[_nTargetIndex].sprite = _spritesRightFace[_nTargetIndex];
                            _transTarget[_nTargetIndex].localPosition = new Vector3(_fTargetAPosition[0, 1], _fTargetAPosition[1, _nTargetIndex]);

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
                else
                {
                    return false;
                }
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
    /// <summary>
    /// Ignored until StartShow enables shooting, and again after StopGame. The touch pixel is read
    /// directly as a pixel of the mask texture, and GetPixel needs that texture to be readable in
    /// Unity.
    /// </summary>
    public void ShootChecker(Vector3 vector3, bool show)
    {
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
            // Shots on transparent pixels, between rows, on a plate already down, or on the wrong
            // side all count as misses.
            PlayerData._nMissCount++;
            // 슈팅 시각화
            if (show)
            {
                ShotPage.Instance.CreateShot(true, false, vector3, 0);
                SingletonA<AudioPlayer>.Instance.Play("MissB", "MissB1");
            }
        }
        // Checked after every shot, so the sixth hit ends the game at once.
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

        // Clearing the flag makes later ShootChecker calls return early, and result 1 tells the
        // poller the round is over.
        _bIsShootStart = false;

        _nRet = 1;
    }
    /// <summary>
    /// Returns 0 while playing and 1 once all six plates are down.
    /// </summary>
    public int Proc()
    {
        return _nRet;
    }
}
