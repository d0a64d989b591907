/*
 * Runs the settings screen. It loads the JSON config and the sensor config, and lets the player
 * change the shot limit (1–20) and the volume (0–100) either by touch regions or by key codes,
 * then saves them back to the config. StartA must run first to find the scene objects and hook up
 * the slider. StartShow then resets the selection and registers OnKeyEnded and OnTouchEnded as
 * input callbacks. Every volume change goes through the slider, whose listener VolChange updates
 * the label and the audio volume. SaveEvent writes the values and sets the code that Proc returns
 * to the polling caller, and Close applies the stored config to PlayerData.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SettingPage : Singleton<SettingPage>
{
    private GameObject _objSettingPanel;

    /// <summary>
    /// Set only by LoadConfig. ShotPage.StartA reads "type", "nMoSize" and "shotpointsize" from it,
    /// so LoadConfig must run before that.
    /// </summary>
    public JObject jsonConfig { get; private set; }

    /// <summary>
    /// Refers to the same JObject as jsonConfig, so SaveEvent's edits also appear in jsonConfig and
    /// are what SetConfigData reads back.
    /// </summary>
    private JObject jObject;
    /// <summary>
    /// Sensor config chosen by the "warningtype" value; it is the source handed to NewMath.
    /// </summary>
    private JObject jObjectSensor;

    // 리턴 값 ( 0 -1 1 2 )
    // Idle, closeGame, reset, start
    private int _nRet;

    // 선택 인덱스
    // 0 => 총알 갯수
    // 1 => 소리 크기
    // 2 => Save ( Exit )
    private int _nSelectIndex;

    // 총알 갯수 설정
    private int _nShotCount;

    // 소리 크기 변경
    private int _nVol;

    // 선택 박스
    private GameObject _objSelectSaveBtn;

    /// <summary>
    /// Highlight shown while the shot count row (index 0) is selected; the save highlight above
    /// does the same for index 2.
    /// </summary>
    private GameObject _objSelectShotCount;

    // 총알 갯수
    private Text _textShotCount;
    // 소리 크기
    private Text _textVolume;
    // 소리 핸들
    private Image _imgVolHandle;
    /// <summary>
    /// Its onValueChanged listener, VolChange, is the one place that applies volume, so VolumeUp,
    /// VolumeDown and StartShow all change volume by setting value.
    /// </summary>
    private Slider _sliderVol;

    /// <summary>
    /// Taken from the optional "SB" config key; false when the key is absent.
    /// </summary>
    public bool Back { get; internal set; }
    /// <summary>
    /// Parsed from the required "type" key in LoadConfig.
    /// </summary>
    public int Type { get;internal set;}
    public int DeviceTpye { get;internal set;}

    /// <summary>
    /// Finds the settings widgets by GameObject name, which Unity resolves only for active objects,
    /// so this must run while they are active and before any other method here touches them. It
    /// also hides both selection highlights.
    /// </summary>
    public void StartA()
    {
        // Panel
        _objSettingPanel = GameObject.Find("Setting Panel");

        // Button
        _objSelectSaveBtn = GameObject.Find("Save Select Image");
        _objSelectShotCount = GameObject.Find("Shot Select Image");

        // Text
        _textShotCount = GameObject.Find("Setting Shot Text").GetComponent<Text>();

        // Slider
        _sliderVol = GameObject.Find("Slider").GetComponent<Slider>();
        _textVolume = GameObject.Find("Vol Text").GetComponent<Text>();
        _imgVolHandle = GameObject.Find("Handle").GetComponent<Image>();

        _objSelectSaveBtn.SetActive(false);
        _objSelectShotCount.SetActive(false);
        _sliderVol.onValueChanged.AddListener(VolChange);
    }
    private void VolChange(float _f)
    {
        // The float slider value is truncated, so 42.7 becomes 42. D2 pads to two digits, so 5
        // shows as "05" while 100 stays "100", and 5 is passed to the player as 0.05.
        _nVol = (int)_f;
        _textVolume.text = string.Format("{0:D2}", _nVol);
        SingletonA<AudioPlayer>.Instance.Volume(_nVol * 0.01f);
    }
    public void LoadConfig()
    {
        GPUtils.DummyData();
        jsonConfig = GPUtils.ReadConfig();
        jObject = jsonConfig;

        // "type" must be integer text; otherwise int.Parse throws and LoadConfig stops before Back
        // and the sensor data are set.
        Type = int.Parse(jsonConfig["type"].ToString());

        if (jsonConfig.ContainsKey("SB"))
        {
            // bool.Parse accepts "true" or "false" in any letter case and throws on other text.
            Back = bool.Parse(jsonConfig["SB"].ToString());
        }
        else
        {
            Back = false;
        }

        // Sensor loading comes after the main config because it needs the "warningtype" key from
        // jsonConfig.
        LoadSensorData(Type);
    }
    public void LoadSensorData(int type)
    {
        string warningType = jsonConfig["warningtype"].ToString();

        jObjectSensor = GPUtils.ReadSensorConfig(warningType);

        // NewMath.SetMathConfig takes a System.Net.Json object, so the Newtonsoft object is
        // serialized to text and reparsed with that library's parser.
        System.Net.Json.JsonObject jsonObject = new System.Net.Json.JsonTextParser().Parse(jObjectSensor.ToString());
        NewMath.Instance.SetMathConfig(jsonObject);

        Debug.LogError(string.Format("{0} Load...", warningType));
    }
    private void SetConfigData()
    {
        // playTimeSec is multiplied by 100 for the timer limit, e.g. 60 becomes 6000.
        PlayerData._nLimiteTimerCount = int.Parse(jObject["playTimeSec"].ToString()) * 100;
        PlayerData._nLimitShootCount = int.Parse(jObject["bullet"].ToString());
        // Volume is reread from jObject rather than kept from the slider. After Close, an unsaved
        // volume change is therefore replaced by the stored value, e.g. a stored 70 gives 0.7.
        _nVol = int.Parse(jObject["vol"].ToString());
        float _f = _nVol * 0.01f;
        SingletonA<AudioPlayer>.Instance.Volume(_f);
    }
    // 시작화면
    public void StartShow()
    {
        // Clears the result so Proc returns 0 until the player saves or sends "SM".
        _nRet = 0;
        _nSelectIndex = 0;
        // The edited count starts from PlayerData's current limit, which SetConfigData sets when
        // Close runs.
        _nShotCount = PlayerData._nLimitShootCount;
        _textShotCount.text = _nShotCount.ToString();

        _objSelectShotCount.SetActive(true);
        SetActive(true);
        // Resets the shared touch counter and hides every pooled bullet before touches here start
        // spawning markers.
        ShotPage.Instance.AllClear(true);

        // From here on, key presses reach OnKeyEnded and touches reach OnTouchEnded.
        SwitchData.Instance.OnCallbackKeyEnded(OnKeyEnded);
        SensorData.Instance.OnCallbackTouchEnded(OnTouchEnded);
        // Setting the slider fires VolChange when the value differs, so the label and the audio
        // volume match _nVol.
        _sliderVol.value = _nVol;
    }

    public void SetActive(bool bIsActive)
    {
        _objSettingPanel.SetActive(bIsActive);
    }
    public bool GetActive()
    {
        return _objSettingPanel.activeSelf;
    }
    public void Close()
    {
        // Applies jObject to PlayerData and the audio before hiding. Edits not saved with
        // SaveEvent are dropped here, because SetConfigData rereads the stored values.
        SetConfigData();
        _nSelectIndex = 0;
        _objSelectSaveBtn.SetActive(false);
        _objSelectShotCount.SetActive(false);
        
        SetActive(false);
    }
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
    /// Maps a touch to a control using fixed pixel rectangles. y 1500–1546 is the shot count row (x
    /// 168–213 down, 351–400 up). y 1220–1370 is the volume row (x 150–406 down by 5, 405–661 up by
    /// 5). y 122–268 with x 780–1030 is Save. For example, (380, 1520) raises the count. All bounds
    /// are exclusive, and an x between 405 and 406 hits volume down because that test runs first.
    /// </summary>
    private void ShootChecker(Vector3 vector3, bool show)
    {
        // Counted before CreateShot, which picks its bullet slot from this counter, so the first
        // touch uses slot 0.
        ++PlayerData._nTouchCount;
        bool _bIsSoundPlay = false;

        // 총알 갯수 증가 버튼
        if (vector3.y > 1500 && vector3.y < 1546)
        {
            if (vector3.x > 168 && vector3.x < 213)
            {
                // Left Down Button
                ShotCountDown();
                _bIsSoundPlay = true;
            }
            else if (vector3.x > 351 && vector3.x < 400)
            {
                // Right Up Button
                ShotCountUp();
                _bIsSoundPlay = true;
            }
        }
        else if (vector3.y > 1220 && vector3.y < 1370)
        {
            if (vector3.x > 150 && vector3.x < 406)
            {
                // Left Down Button
                VolumeDown(5);
                _bIsSoundPlay = true;
            }
            else if (vector3.x > 405 && vector3.x < 661)
            {
                // Right Up Button
                VolumeUp(5);
                _bIsSoundPlay = true;
            }
        }
        else if (vector3.y > 122 && vector3.y < 268)
        {
            if (vector3.x > 780 && vector3.x < 1030)
            {
                // Save Button
                SaveEvent();
                _bIsSoundPlay = true;
            }
        }

        // A touch outside every rectangle plays the miss sound instead of the button sound.
        if (_bIsSoundPlay)
        {
            SingletonA<AudioPlayer>.Instance.Play("Etc", "Button");
        }
        else
        {
            SingletonA<AudioPlayer>.Instance.Play("MissA", "MissA1");
        }

        if (show)
        {
            ShotPage.Instance.CreateShot(false, false, vector3, 0);
        }
    }

    /// <summary>
    /// "SM" sets result 2. "S" saves only while Save (index 2) is selected. "U" and "D" move the
    /// selection, and "L" and "R" change the selected value. Unrecognised keys change nothing but
    /// still play the button sound below.
    /// </summary>
    public void OnKeyEnded(string _skey)
    {
        if (_skey.Equals("SM"))
        {
            _nRet = 2;
        }
        else if (_skey.Equals("S"))
        {
            if (_nSelectIndex == 2)
            {
                SaveEvent();
            }
        }
        else if (_skey.Equals("U"))
        {
            UpBtnEvent();
        }
        else if (_skey.Equals("D"))
        {
            DownBtnEvent();
        }
        else if (_skey.Equals("R"))
        {
            RightBtnEvent();
        }
        else if (_skey.Equals("L"))
        {
            LeftBtnEvent();
        }

        SingletonA<AudioPlayer>.Instance.Play("Etc", "Button");
    }
    /// <summary>
    /// Entry 8 of GPUtils.TextColor marks the handle as selected, and entry 1 as not selected.
    /// </summary>
    private void ChangeHandleColor(bool _bIsSelect)
    {
        if (_bIsSelect)
        {
            _imgVolHandle.color = GPUtils.HexToColor(GPUtils.TextColor[8]);
        }
        else
        {
            _imgVolHandle.color = GPUtils.HexToColor(GPUtils.TextColor[1]);
        }
    }

    /// <summary>
    /// Shows exactly one cue for the current index: the shot count box for 0, the volume handle
    /// colour for 1, the save box for 2. Any other index leaves the cues unchanged.
    /// </summary>
    private void SelectOption()
    {
        if (_nSelectIndex == 0)
        {
            ChangeHandleColor(false);
            _objSelectSaveBtn.SetActive(false);
            _objSelectShotCount.SetActive(true);
        }
        else if (_nSelectIndex == 1)
        {
            ChangeHandleColor(true);
            _objSelectSaveBtn.SetActive(false);
            _objSelectShotCount.SetActive(false);
        }
        else if (_nSelectIndex == 2)
        {
            ChangeHandleColor(false);
            _objSelectSaveBtn.SetActive(true);
            _objSelectShotCount.SetActive(false);
        }
    }

    /// <summary>
    /// Moves the selection up with wrap-around, e.g. 0 becomes 2.
    /// </summary>
    private void UpBtnEvent()
    {
        _nSelectIndex--;
        if (_nSelectIndex < 0)
        {
            _nSelectIndex = 2;
        }
        SelectOption();
    }
    /// <summary>
    /// Moves the selection down with wrap-around, e.g. 2 becomes 0.
    /// </summary>
    private void DownBtnEvent()
    {
        _nSelectIndex++;
        if (_nSelectIndex > 2)
        {
            _nSelectIndex = 0;
        }
        SelectOption();
    }
    /// <summary>
    /// With Save selected (index 2), left and right do nothing. Volume steps by 1 here, compared
    /// with 5 for touches.
    /// </summary>
    private void LeftBtnEvent()
    {
        if (_nSelectIndex == 0)
        {
            ShotCountDown();
        }
        else if (_nSelectIndex == 1)
        {
            VolumeDown(1);
        }
    }
    private void RightBtnEvent()
    {
        if (_nSelectIndex == 0)
        {
            ShotCountUp();
        }
        else if (_nSelectIndex == 1)
        {
            VolumeUp(1);
        }
    }
    /// <summary>
    /// Clamps at 100 (e.g. 98 + 5 gives 100), then assigns the slider so VolChange applies the new
    /// level.
    /// </summary>
    private void VolumeUp(int _n)
    {
        _nVol +=_n;
        if(_nVol > 100)
        {
            _nVol = 100;
        }
        _sliderVol.value = _nVol;
    }
    /// <summary>
    /// Clamps at 0 (e.g. 3 - 5 gives 0); like VolumeUp, it applies the change through the slider.
    /// </summary>
    private void VolumeDown(int _n)
    {
        _nVol -=_n;
        if(_nVol < 0)
        {
            _nVol = 0;
        }
        _sliderVol.value = _nVol;
    }
    /// <summary>
    /// The count cycles within 1–20 instead of clamping, so 20 up gives 1.
    /// </summary>
    private void ShotCountUp()
    {
        _nShotCount++;
        if (_nShotCount > 20)
        {
            _nShotCount = 1;
        }
        _textShotCount.text = _nShotCount.ToString();
    }
    /// <summary>
    /// Mirrors ShotCountUp, so 1 down gives 20.
    /// </summary>
    private void ShotCountDown()
    {
        _nShotCount--;
        if (_nShotCount < 1)
        {
            _nShotCount = 20;
        }
        _textShotCount.text = _nShotCount.ToString();
    }
    /// <summary>
    /// Stores the edited values in jObject (shared with jsonConfig) and writes it under "config".
    /// PlayerData only picks up the new values when Close calls SetConfigData. Result 1 lets the
    /// polling caller react.
    /// </summary>
    private void SaveEvent()
    {
        jObject["bullet"] = _nShotCount;
        jObject["vol"] = _nVol;
        GPUtils.Write("config", jObject);
        _nRet = 1;
    }

    /// <summary>
    /// Polled by the caller: 0 while idle, 1 after a save, 2 after the "SM" key.
    /// </summary>
    public int Proc()
    {
        return _nRet;
    }
}
