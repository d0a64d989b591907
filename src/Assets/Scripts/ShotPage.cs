/*
 * Keeps a pool of 256 bullet-hole markers under the shot panel and places them where touches land.
 * StartA creates and sizes the pool from SettingPage.jsonConfig, so the settings config must be
 * loaded first. CreateShot converts a touch from screen pixels to a panel-centred position. It
 * reuses the slot picked by PlayerData._nTouchCount, wrapping that counter back to 1 once it
 * passes the shot limit. AllClear resets the counter and hides the pool, and HideShot removes a
 * hit marker half a second later through a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ShotPage : Singleton<ShotPage>
{
    private GameObject _objShotPanel;

    // 리턴 값 ( 0 -1 )
    // Idle, closeGame, reset
    private int _nRet;

    private GameObject _shotObjPrefab;
    /// <summary>
    /// One shared 0.5 second wait, reused by every CoHideShot.
    /// </summary>
    private WaitForSeconds waitForSeconds;

    /// <summary>
    /// Fixed pool whose slots are reused by index rather than created per shot.
    /// </summary>
    private GameObject[] _objShots;

    public void StartA()
    {
        _objShotPanel = GameObject.Find("Shot Group Panel");
        _shotObjPrefab = Resources.Load("Prefab/Bullet") as GameObject;
        waitForSeconds = new WaitForSeconds(0.5f);

        _objShots = new GameObject[256];
        for (int _nIndex = 0; _nIndex < _objShots.Length; _nIndex++)
        {
            _objShots[_nIndex] = Instantiate(_shotObjPrefab, _objShotPanel.transform);
            _objShots[_nIndex].SetActive(false);
            Transform _transform = _objShots[_nIndex].transform;

            int _nType = int.Parse(SettingPage.Instance.jsonConfig["type"].ToString());
            int _nMoSize = int.Parse(SettingPage.Instance.jsonConfig["nMoSize"].ToString());
            // Scale example: shotpointsize 75 and nMoSize 32 give 75 * 0.02 * (32 / 32) = 1.5. A
            // larger nMoSize shrinks the marker, e.g. 64 gives 0.75.
            float _fV = 32f / _nMoSize;

            float _fScale = int.Parse(SettingPage.Instance.jsonConfig["shotpointsize"].ToString()) * 0.02f * _fV;
            _transform.localScale = new Vector3(_fScale,_fScale,_fScale);
            // Above scale 1, the second child gets its own scale, which falls as the parent grows.
            // With 1.5 and type 0 it gets 1.72 - 1.5 = 0.22. Type 1 gives -0.22, which is raised
            // to the 0.2 floor.
            if (_fScale > 1f)
            {
                _transform = _transform.GetChild(1);
                if (_nType == 1)
                {
                    _fScale = 1.28f - _fScale;
                }
                else if(_nType == 0)
                {
                    _fScale = 1.72f - _fScale;
                }
                else
                {
                    _fScale = 2.00f - _fScale;
                }
                if (_fScale > 0.2f)
                {
                    _transform.localScale = new Vector3(_fScale,_fScale,_fScale);
                }
                else
                {
                    _transform.localScale = new Vector3(0.2f,0.2f,0.2f);
                }
            }
        }
    }
    public void SetActive(bool bIsActive)
    {
        _objShotPanel.SetActive(bIsActive);
    }
    public bool GetActive()
    {
        return _objShotPanel.activeSelf;
    }
    public void Close()
    {
        SetActive(false);
    }
    /// <summary>
    /// Resets the shared touch counter so the next shot uses slot 0. With _bIsResult true, each
    /// marker goes through BulletAni.OnHide; otherwise it is deactivated directly. Any exception,
    /// such as the pool not existing before StartA, is logged and ends the loop early, leaving
    /// later markers as they were.
    /// </summary>
    public void AllClear(bool _bIsResult)
    {
        PlayerData._nTouchCount = 0;

        try
        {
            for (int _nIndex = 0; _nIndex < _objShots.Length; _nIndex++)
            {
                
                if(_bIsResult)
                {
                    _objShots[_nIndex].GetComponent<BulletAni>().OnHide();
                }
                else
                {
                    _objShots[_nIndex].SetActive(false);
                }
            }
        }
        catch (System.Exception e) {
                Debug.Log(e);
            }
    }

    /// <summary>
    /// Picks a conversion mode for OnVector3Checker from the platform and screen width. Windows
    /// wider than 1080 uses mode 1, Android wider than 1080 uses mode 3, and everything else uses
    /// mode 0. The counter is wrapped before use, so with a limit of 10 an 11th touch reuses slot
    /// 0. The counter must already be at least 1, because the slot is the counter minus one.
    /// </summary>
    public void CreateShot(bool _bIsPlay, bool _bIsHit, Vector3 vector3, int _n)
    {
        BulletAni _bulletAni;

        Vector3 _temp;

        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            if(Screen.width > 1080)
            {
                _temp = OnVector3Checker(vector3, 1);
            }
            else
            {
                _temp = OnVector3Checker(vector3, 0);
            }
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            if(Screen.width > 1080)
            {
                _temp = OnVector3Checker(vector3, 3);
            }
            else
            {
                _temp = OnVector3Checker(vector3, 0);
            }
        }
        else if (Screen.width > 1080)
        {
            // 4K
            _temp = OnVector3Checker(vector3, 0);
        }
        else
        {
            // FHD
            _temp = OnVector3Checker(vector3, 0);
        }
        if(PlayerData._nTouchCount > PlayerData._nLimitShootCount){
            PlayerData._nTouchCount = 1;
        }

        // In play, _n == 1 swaps the marker image. Otherwise a miss gets MissColor and a hit is
        // hidden after the shared 0.5 second wait. Outside play, the marker is only shown.
        if (_bIsPlay)
        {
            GameObject _objShot = _objShots[PlayerData._nTouchCount - 1];
            _objShot.transform.localPosition = _temp;

            _bulletAni = _objShot.GetComponent<BulletAni>();
            _bulletAni.OnShow();
            if (_n == 1)
            {
                _bulletAni.ChangeImage();
            }
            else
            {
                if (!_bIsHit)
                {
                    _bulletAni.MissColor();
                }
                else
                {
                    HideShot(PlayerData._nTouchCount - 1);
                }
            }
            _bulletAni.SetText();
        }
        else
        {
            GameObject _objShot = _objShots[PlayerData._nTouchCount - 1];
            _objShot.transform.localPosition = _temp;
            _bulletAni = _objShot.GetComponent<BulletAni>();
            _bulletAni.OnShow();
        }
        _bulletAni = null;
    }

    /// <summary>
    /// Turns bottom-left touch pixels into a centre-origin panel position by subtracting half the
    /// screen. Mode 0 uses fixed 540 × 960 halves on Android and the real screen elsewhere, so
    /// (1000, 1500) on Android gives (460, 540). Mode 1 also rotates a quarter turn: on a 3840 ×
    /// 2160 screen, (2000, 1200) gives (-120, 80). Mode 2 always uses the real screen. Modes 3, 4
    /// and any other value use fixed 960 × 540 halves.
    /// </summary>
    private Vector3 OnVector3Checker(Vector3 vector3, int _nType)
    {
        Vector3 _temp;
        if (_nType == 0)
        {
            float _fScreenWidth, _fScreenHeight;

            if (Application.platform == RuntimePlatform.Android)
            {
                _fScreenWidth = 540;
                _fScreenHeight = 960;
            }
            else
            {
                _fScreenWidth = Screen.width * 0.5f;
                _fScreenHeight = Screen.height * 0.5f;
            }

            _temp = new Vector3(vector3.x - _fScreenWidth, vector3.y - _fScreenHeight, 0f);
        }
        else if(_nType == 1)
        {
            float _fScreenWidth = Screen.width * 0.5f;
            float _fScreenHeight = Screen.height * 0.5f;
            // x = -y, y = x
            _temp = new Vector3(-(vector3.y - _fScreenHeight), vector3.x - _fScreenWidth, 0f);
        }
        else if(_nType == 2)
        {
            float _fScreenWidth = Screen.width * 0.5f;
            float _fScreenHeight = Screen.height * 0.5f;
            _temp = new Vector3(vector3.x - _fScreenWidth, vector3.y - _fScreenHeight, 0f);
        }
        else if(_nType == 3)
        {
            float _fScreenWidth = 960;
            float _fScreenHeight = 540;
            _temp = new Vector3(vector3.x - _fScreenWidth, vector3.y - _fScreenHeight, 0f);
        }
        else if(_nType == 4)
        {
            float _fScreenWidth = 960;
            float _fScreenHeight = 540;
            _temp = new Vector3(vector3.x - _fScreenWidth, vector3.y - _fScreenHeight, 0f);
        }
        else
        {
            float _fScreenWidth = 960;
            float _fScreenHeight = 540;
            _temp = new Vector3(vector3.x - _fScreenWidth, vector3.y - _fScreenHeight, 0f);
        }
        return _temp;
    }

    /// <summary>
    /// Hides the marker at a slot index after a delay. The lookup goes through the panel's
    /// children, so it relies on the pooled markers being those children in the order StartA
    /// created them.
    /// </summary>
    public void HideShot(int _nIndex)
    {
        StartCoroutine(CoHideShot(_nIndex));
    }

    IEnumerator CoHideShot(int _nIndex)
    {
        int _nTempIndex = _nIndex;
        yield return waitForSeconds;
        _objShotPanel.transform.GetChild(_nTempIndex).gameObject.SetActive(false);
    }
}
