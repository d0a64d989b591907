/*
 * Runs the app's main loop as one MonoBehaviour that owns the shared state value `eGAME_STATE`.
 * `Start` sets up the page singletons, loads config and audio, and on Windows opens two serial
 * ports; it then starts `CoProc`, which checks the state once per frame. UDP commands arrive in
 * `OnCommadLineEnd`, and a watchdog `NetworkChecker` can force `DISCONNECT`. Both only write a new
 * state, and `CoProc` acts on it in a later frame. `Update` turns mouse and key input into events
 * and sends them to `BootPage` or `GamePage`, depending on the current state.
 */
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainScript : MonoBehaviour
{
    /// <summary>
    /// `CoProc` handles only `PORTOPEN`, `BOOT`, `WAITMODE`, `CONNECT`, `DISCONNECT`, `ALLCLEAR`,
    /// `START` and `END`; in any other state the loop just idles each frame.
    /// </summary>
    public enum GAME_STATE
    {
        PORTOPEN = 0,
        WARNING = 1,
        RULES = 2,
        START = 3,
        SETTING = 4,
        RESULT = 5,
        WAITING = 6,
        END = 7,
        TIMER = 8,
        READY = 9,
        BOOT = 10,
        WAITMODE = 11,
        CONNECT = 12,
        DISCONNECT = 13,
        ALLCLEAR = 14
    }
    /// <summary>
    /// Static and shared: `CoProc`, the UDP handler and the watchdog all write it, and the input
    /// handlers read it to pick the page that gets input.
    /// </summary>
    public static GAME_STATE eGAME_STATE;

    /// <summary>
    /// Kept so that `Quit` can stop the serial startup coroutine.
    /// </summary>
    private IEnumerator enumeratorCoSerial;
    
    /// <summary>
    /// Watchdog counter: each UDP command resets it to 3, and `NetworkChecker` decrements it every
    /// 3 s.
    /// </summary>
    private int _nNetworkCount;
    /// <summary>
    /// Ensures the UDP socket and its callback are set up only once, even if `PORTOPEN` is reached
    /// again.
    /// </summary>
    private bool _bIsOpenUDP;

    [SerializeField]
    private GameObject cursorObj;
    /// <summary>
    /// Seconds left before the drawn cursor hides; each mouse move resets it to 1.
    /// </summary>
    private float cursorVisibleTime;
    private Vector3 vector3MousePosition;

    private ComPort SensorComPort;
    private ComPort SwitchComPort;

    /// <summary>
    /// Input gate: key and mouse events are dropped while it is false; it becomes true at the end
    /// of `Start` and is cleared during `FullScreenCheck`.
    /// </summary>
    private bool bIsInstallBootCheck;
    /// <summary>
    /// Edge flag so that holding Ctrl+Alt sends "SM" only once per hold.
    /// </summary>
    private bool bIsSMDown;

    private void Awake()
    {
        // -1 is Unity's `SleepTimeout.NeverSleep`, so the screen stays on.
        Screen.sleepTimeout = -1;
        Screen.SetResolution(1080, 1920, true);
    }

    private void OpenUDP()
    {
        if (_bIsOpenUDP)
            return;

        _bIsOpenUDP = true;

        // Once a command line is complete, the socket calls `OnCommadLineEnd`, which drives all
        // network state changes.
        Singleton<UdpSocketUnirx>.Instance.StartA(24957);
        Singleton<UdpSocketUnirx>.Instance.OnCallbackCommadEnded(OnCommadLineEnd);
    }
    
    void Start()
    {
        Cursor.visible = false;
        cursorObj.SetActive(false);

        try
        {
            // Order matters here: `LoadConfig` must run before `jsonConfig` is read below. Each
            // page's `StartA` runs before its `SetActive(false)`, because Unity's
            // `GameObject.Find` only finds active objects. If any step throws, the catch logs it
            // and the rest is skipped, including starting `CoProc`.
            SingletonA<AlwaysOnTop>.Instance.BringWindowToTop();

            Singleton<SettingPage>.Instance.LoadConfig();
            MHLogManager.LoadLog();

            SingletonA<AudioPlayer>.Instance.Load("Etc");
            SingletonA<AudioPlayer>.Instance.Load("HitG");
            SingletonA<AudioPlayer>.Instance.Load("MissA");
            SingletonA<AudioPlayer>.Instance.Load("MissB");

            Singleton<ConnectPanel>.Instance.StartA();
            Singleton<TimerPage>.Instance.StartA();
            Singleton<ShotPage>.Instance.StartA();
            Singleton<GamePage>.Instance.StartA();
            Singleton<OverlayPage>.Instance.StartA();
            Singleton<BootPage>.Instance.StartA();
            Singleton<TargetTypeAPage>.Instance.StartA();
            Singleton<TargetTypeBPage>.Instance.StartA();
            Singleton<TargetTypeCPage>.Instance.StartA();
            Singleton<TargetTypeDPage>.Instance.StartA();

            Singleton<GamePage>.Instance.SetActive(false);
            Singleton<OverlayPage>.Instance.SetActive(false);
            Singleton<BootPage>.Instance.SetActive(false);

            Singleton<SensorData>.Instance.StartA();
            Singleton<SwitchData>.Instance.StartA();

            Singleton<TargetTypeAPage>.Instance.SetActive(false);
            Singleton<TargetTypeBPage>.Instance.SetActive(false);
            Singleton<TargetTypeCPage>.Instance.SetActive(false);
            Singleton<TargetTypeDPage>.Instance.SetActive(false);

            eGAME_STATE = GAME_STATE.PORTOPEN;

            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
            {
                // The ports are created only on Windows, so on other platforms they stay null;
                // `Quit` checks for that.
                SensorComPort = gameObject.AddComponent<ComPort>();
                SwitchComPort = gameObject.AddComponent<ComPort>();

                enumeratorCoSerial = CoSerial();
                StartCoroutine(enumeratorCoSerial);
            }

            // The config stores the volume as a percentage, e.g. 80 * 0.01 = 0.8 for
            // `AudioListener.volume`.
            AudioListener.volume = (float)Singleton<SettingPage>.Instance.jsonConfig["effectvolume"] * 0.01f;

            StartCoroutine(CoProc());
            bIsInstallBootCheck = true;
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }
    }

    /// <summary>
    /// Waits one frame, opens the switch port at 115200 baud, then waits 3 s before opening the
    /// sensor port, so the two openings never overlap in time.
    /// </summary>
    IEnumerator CoSerial()
    {
        yield return null;
        SwitchComPort.type = (int)ComPort.COMPORT_TYPE.U;
        StartCoroutine(SwitchComPort.CoSerialPort(115200));
        yield return new WaitForSeconds(3);
        SensorComPort.type = (int)ComPort.COMPORT_TYPE.S;
        StartCoroutine(SensorComPort.CoSerialPort(115200));
    }

    /// <summary>
    /// Transient states (`PORTOPEN`, `WAITMODE`, `CONNECT`, `DISCONNECT`, `ALLCLEAR`) first set the
    /// state to `BOOT` and then do their work, so the work runs once. `BOOT` and `START` poll their
    /// page's `Proc()` every frame, and a return of 2 moves to `END`.
    /// </summary>
    IEnumerator CoProc()
    {
        while (true)
        {
            yield return null;

            if (eGAME_STATE == GAME_STATE.PORTOPEN)
            {
                eGAME_STATE = GAME_STATE.BOOT;
                OpenUDP();
                Singleton<BootPage>.Instance.StartShow();
            }
            else if (eGAME_STATE == GAME_STATE.BOOT)
            {
                if (Singleton<BootPage>.Instance.Proc() == 2)
                {
                    eGAME_STATE = GAME_STATE.END;

                }
            }
            else if (eGAME_STATE == GAME_STATE.WAITMODE)
            {
                eGAME_STATE = GAME_STATE.BOOT;
                PlayerData.ResetPlayerData();
                Singleton<GamePage>.Instance.Close();
                Singleton<BootPage>.Instance.WaitMode();
                Singleton<BootPage>.Instance.SetShowExitButton(false);
            }
            else if (eGAME_STATE == GAME_STATE.CONNECT)
            {
                eGAME_STATE = GAME_STATE.BOOT;
                StartCoroutine(Singleton<BootPage>.Instance.ConnectNetwork());
            }
            else if (eGAME_STATE == GAME_STATE.DISCONNECT)
            {
                eGAME_STATE = GAME_STATE.BOOT;

                // Stops the watchdog; the next UDP command restarts it.
                if (IsInvoking("NetworkChecker"))
                    CancelInvoke("NetworkChecker");

                StartCoroutine(Singleton<GamePage>.Instance.StopSend());
                Singleton<GamePage>.Instance.Close();
                Singleton<BootPage>.Instance.DisconnectNetwork();
                Singleton<BootPage>.Instance.SetShowExitButton(true);
            }
            else if (eGAME_STATE == GAME_STATE.ALLCLEAR)
            {
                eGAME_STATE = GAME_STATE.BOOT;
                Singleton<OverlayPage>.Instance.SetActive(true);
                Singleton<OverlayPage>.Instance.SetText("END", 1);
                StartCoroutine(Singleton<GamePage>.Instance.StopSend());
                // This wait pauses the whole loop, so for 3 s no state is polled, even though the
                // state is already `BOOT`.
                yield return new WaitForSeconds(3);
                Singleton<GamePage>.Instance.HideMenuButton(true);
                Singleton<BootPage>.Instance.SetShowExitButton(true);
            }
            else if (eGAME_STATE == GAME_STATE.START)
            {
                if (Singleton<GamePage>.Instance.Proc() == 2)
                {
                    eGAME_STATE = GAME_STATE.END;
                }
            }
            else if (eGAME_STATE == GAME_STATE.END)
            {
                // Switches to `WAITING`, which `CoProc` doesn't handle, so `END` runs once; after
                // 0.3 s the app quits.
                eGAME_STATE = GAME_STATE.WAITING;
                yield return new WaitForSeconds(0.3f);
                Quit();
            }
        }
    }

    private void OnApplicationQuit()
    {
        Singleton<UdpSocketUnirx>.Instance.Quit();
    }

    void Quit()
    {
        if (enumeratorCoSerial != null)
            StopCoroutine(enumeratorCoSerial);

        // On Android the native UART does the shutdown; elsewhere each serial port that was
        // created is disconnected before `Application.Quit`.
        Singleton<UdpSocketUnirx>.Instance.Quit();

        if (Application.platform == RuntimePlatform.Android)
        {
            Singleton<NativeInternaluart>.Instance.AppQuit();
        }
        else
        {
            if (SensorComPort != null) SensorComPort.DisconnectComPort();
            if (SwitchComPort != null) SwitchComPort.DisconnectComPort();
        }
        
        Application.Quit();
    }

    private void Update()
    {        
        // Moves the cursor sprite to the mouse's world position, then hides it after 1 s without
        // movement, counting down with `Time.deltaTime`.
        if (Input.mousePosition != vector3MousePosition)
        {
            cursorObj.SetActive(true);
            Vector3 vector3 = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            cursorObj.transform.position = new Vector3(vector3.x, vector3.y, 0);
            vector3MousePosition = Input.mousePosition;
            cursorVisibleTime = 1;
        }
        else
        {
            if (cursorVisibleTime > 0)
            {
                cursorVisibleTime -= Time.deltaTime;
                if (cursorVisibleTime <= 0)
                    cursorObj.SetActive(false);
            }
        }

        if (Input.mousePosition != vector3MousePosition)
        {
            Cursor.visible = true;
            vector3MousePosition = Input.mousePosition;
        }
        else
        {
            Cursor.visible = false;
        }

        // Mouse release is handled before the key checks, so a click and a key can both be handled
        // in the same frame.
        if (Input.GetKeyUp(KeyCode.Mouse0))
        {
            InputDevMouseEvent(Input.mousePosition);
        }

        // Each mapped key returns early, so at most one key event fires per frame. `LeftControl`
        // is checked before the Ctrl+Alt combination, so the frame Ctrl goes down sends "M"; the
        // combination only matches on later frames while both keys are held.
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            InputDevKeyEvent("U");
            return;
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            InputDevKeyEvent("D");
            return;
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            InputDevKeyEvent("L");
            return;
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            InputDevKeyEvent("R");
            return;
        }
        else if (Input.GetKeyDown(KeyCode.Return))
        {
            InputDevKeyEvent("S");
            return;
        }
        else if (Input.GetKeyDown(KeyCode.LeftControl))
        {
            InputDevKeyEvent("M");
            return;
        }
        else if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftControl))
        {
            if (!bIsSMDown)
                InputDevKeyEvent("SM");
            bIsSMDown = true;
            return;
        }
        // Reached only when Ctrl+Alt is not held, which re-arms the "SM" event.
        bIsSMDown = false;

        if (Input.GetKeyDown(KeyCode.LeftShift))
        {
            Singleton<ConnectPanel>.Instance.LockCursor(false);
            return;
        }
        
    }

    private void InputDevKeyEvent(string key)
    {
        // `ConnectSerialPort` runs on every input, even while the gate below drops the event.
        Singleton<ConnectPanel>.Instance.ConnectSerialPort();
        if (!bIsInstallBootCheck)
            return;

        if (key.Equals("UD"))
            Singleton<ConnectPanel>.Instance.LockCursor(true);
        if (key.Equals("LR"))
            Singleton<ConnectPanel>.Instance.LockCursor(false);

        // Keys are sent to `BootPage` in `BOOT` and to `GamePage` in `START`; in any other state
        // they are dropped.
        if (eGAME_STATE == GAME_STATE.BOOT)
            Singleton<BootPage>.Instance.OnKeyEnded(key);
        else if (eGAME_STATE == GAME_STATE.START)
            Singleton<GamePage>.Instance.OnKeyEnded(key);

    }

    private void InputDevMouseEvent(Vector3 vector3)
    {
        Singleton<ConnectPanel>.Instance.ConnectSerialPort();
        if (!bIsInstallBootCheck)
            return;

        if (eGAME_STATE == GAME_STATE.BOOT)
            Singleton<BootPage>.Instance.OnTouchEnded(vector3, false);

        else if(eGAME_STATE == GAME_STATE.START)
            Singleton<GamePage>.Instance.OnTouchEnded(vector3, false);

    }

    /// <summary>
    /// Closes the input gate for its whole run: it waits 3 s, and if `GPUtils.CreateFile` is set it
    /// calls the native full-screen check, waits 0.5 s and clears all shots before opening the gate
    /// again.
    /// </summary>
    IEnumerator FullScreenCheck()
    {
        yield return new WaitForSeconds(3.0f);
        bIsInstallBootCheck = false;
        if (GPUtils.CreateFile)
        {
            Singleton<NativeInternaluart>.Instance.FullScreenCheck();
            yield return new WaitForSeconds(0.5f);
            Singleton<ShotPage>.Instance.AllClear(true);
        }
        bIsInstallBootCheck = true;
    }

    /// <summary>
    /// Counts are checked before the decrement, so after the last command it takes five calls to
    /// see -1. With calls every 3 s at a fixed phase, DISCONNECT follows about 12 to 15 s of
    /// silence.
    /// </summary>
    private void NetworkChecker()
    {
        if (_nNetworkCount < 0)
        {
            eGAME_STATE = GAME_STATE.DISCONNECT;
        }
        _nNetworkCount--;
    }
    
    /// <summary>
    /// The command is a JSON object with an integer "cmd". If "cmd" is missing or not numeric, this
    /// throws before any state changes. Every parsed command refreshes the watchdog; commands with
    /// no matching case do nothing else.
    /// </summary>
    private void OnCommadLineEnd(string _sCmd)
    {
        JObject jObject = JObject.Parse(_sCmd);
        int _nCmd = int.Parse(jObject["cmd"].ToString());

        _nNetworkCount = 3;

        // The watchdog first runs 3 s after the first command, then every 3 s.
        if(!IsInvoking("NetworkChecker"))
            InvokeRepeating("NetworkChecker", 3f, 3f);

        switch (_nCmd)
        {
            // For example {"cmd":0,"gindex":2} sets `START`, closes the boot page and calls
            // `GamePage.StartShow(true, 2)`. Case 3 does the same but passes false.
            case 0:
                eGAME_STATE = GAME_STATE.START;
                Singleton<BootPage>.Instance.Close();
                Singleton<BootPage>.Instance.SetShowExitButton(false);

                int _nStartIndex = int.Parse(jObject["gindex"].ToString());
                Singleton<GamePage>.Instance.StartShow(true, _nStartIndex);
                break;
            case 1:
                eGAME_STATE = GAME_STATE.ALLCLEAR;
                break;
            case 2:
                eGAME_STATE = GAME_STATE.WAITMODE;
                break;
            case 3:
                eGAME_STATE = GAME_STATE.START;
                Singleton<BootPage>.Instance.Close();
                Singleton<BootPage>.Instance.SetShowExitButton(false);

                int _nNoRetIndex = int.Parse(jObject["gindex"].ToString());
                Singleton<GamePage>.Instance.StartShow(false, _nNoRetIndex);
                break;
            case 4:
                eGAME_STATE = GAME_STATE.END;
                break;
            case 100:
                // Stores the device index and server IP before `CONNECT`, so `ConnectNetwork` can
                // read them when `CoProc` runs it in a later frame.
                int device_index = int.Parse(jObject["gindex"].ToString());
                Singleton<UdpSocketUnirx>.Instance._nDeviceIndex = device_index;
                Singleton<UdpSocketUnirx>.Instance._sServerIP = jObject["IP"].ToString();
                StartCoroutine(Singleton<BootPage>.Instance.ShowDeviceText());
                eGAME_STATE = GAME_STATE.CONNECT;
                break;
            case 101:
                eGAME_STATE = GAME_STATE.DISCONNECT;
                break;
            case 103:
                int _nIndex = int.Parse(jObject["gindex"].ToString());
                Singleton<UdpSocketUnirx>.Instance._nDeviceIndex = _nIndex;
                StartCoroutine(Singleton<BootPage>.Instance.ShowDeviceText());
                break;
            case 104:
                // Replies with just {"cmd":104}, dropping all other fields from the request.
                jObject.RemoveAll();
                jObject.Add("cmd", 104);
                Singleton<UdpSocketUnirx>.Instance.UdpSend(jObject.ToString());

                break;
            case 105:
                int _nValue = int.Parse(jObject["gindex"].ToString());
                Singleton<UdpSocketUnirx>.Instance._nDeviceIndex = _nValue;
                StartCoroutine(Singleton<BootPage>.Instance.ShowDeviceText());
                
                break;


            default:
                break;
        }
    }


}
