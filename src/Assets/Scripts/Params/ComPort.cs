/*
 * Finds and talks to a serial device on Windows COM ports. The CoSerialPort coroutine runs a state
 * machine that lists port names, opens each in turn on a background thread, sends a query and
 * waits 1.5 s for an answer before moving on. Once a device answers, it keeps re-querying it and
 * goes back to a rescan if the answers stop. A polling task reads bytes one at a time and
 * CheckMessage assembles them into framed messages, setting the _bIsDevice and _bIsCheck flags
 * that the coroutine tests. The type field picks the framing and the query: types 0 and 2 use
 * brace-delimited text, type 1 uses 0x02/0x03 byte frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public class ComPort : MonoBehaviour {
    /// <summary>
    /// States of the CoSerialPort loop; WAIT only holds the loop until a check method sets the next
    /// state, and READ has an empty branch.
    /// </summary>
    public enum SERIAL {
        OPEN,
        FIND,
        CHECK,
        DISCONNECT,
        CONNECT,
        WAIT,
        READ,
        DEVCHECK,
        FINDDEV,
        NEXTFIND
    }
    public enum COMPORT_TYPE {
        S = 0,
        U = 2
    }
    /// <summary>
    /// Created and opened on the thread started by Open, read by the polling task, and set to null
    /// whenever it is closed.
    /// </summary>
    SerialPort mySerialPort = null;

    byte[] recvBuf = new byte[1024];

    string _tmp_buffer = "";

    /// <summary>
    /// Collects one framed message across calls to CheckMessage and is cleared after each closing
    /// byte.
    /// </summary>
    StringBuilder stringBuilder = new StringBuilder();
    /// <summary>
    /// Baud rate. FindComPort(int) and CoSerialPort overwrite it, while FindComPort() keeps the
    /// current value.
    /// </summary>
    int _b = 115200;

    /// <summary>
    /// Port names from the last scan; _index walks it from the last entry down to 0.
    /// </summary>
    List<string> _comList;

    int _index = 0;
    bool readstart;
    CancellationTokenSource cancel = null;
    Task readTask = null;

    int[] _buffer = new int[256];
    /// <summary>
    /// Last byte read by the polling task; CheckMessage appends this field, which holds the same
    /// value as its argument.
    /// </summary>
    int readByte;
    byte recvByte;
    /// <summary>
    /// True between an opening and a closing frame byte; bytes outside a frame are dropped.
    /// </summary>
    bool _buffer_check;
    /// <summary>
    /// Set when a framed reply identifies the device; cleared only when a write fails or when
    /// CheckDevice finds no reply.
    /// </summary>
    bool _bIsDevice;
    int _buffer_index;
    /// <summary>
    /// Set by a complete frame (type 0 or 1) or an identifying frame (type 2); CheckWriteCom clears
    /// it before each re-query so CheckDevice can tell whether a new reply came in.
    /// </summary>
    bool _bIsCheck = false;

    /// <summary>
    /// Selects the framing and query format: 0 and 2 for brace-framed text, 1 for byte frames; any
    /// other value sends nothing and parses nothing.
    /// </summary>
    public int type = 0;
    Thread thread = null;
    Thread readThread = null;
    SERIAL eSerial = SERIAL.OPEN;

    /// <summary>
    /// Closes the port first, then cancels the polling task and waits for it to end, then joins the
    /// open thread; each step catches its own exceptions, so a failure in one does not skip the
    /// rest.
    /// </summary>
    public void AppQuit() {
        try {
            if (mySerialPort != null) {
                mySerialPort.Close();
                mySerialPort = null;
            }
        } catch (Exception) {
        }

        try {
            if (cancel != null) {
                cancel.Cancel();
                cancel.Dispose();
                cancel = null;
            }

            if (readTask != null) {
                readTask.Wait();
                readTask.Dispose();
                readTask = null;
            }
        } catch (Exception) {
        }

        try{
            if (thread != null) {
                thread.Join();
            }
        }catch {
            
        }

        CancelInvoke();
    }

    public void DisconnectComPort() {
        try {
            if (mySerialPort != null) {
                mySerialPort.Close();
                mySerialPort = null;
            }
        } catch (Exception) {
        }
    }

    /// <summary>
    /// Rescans port names and points _index at the last one, so the first Open tries the last name
    /// listed; with no ports, _index becomes -1.
    /// </summary>
    public void FindComPort() {
        _index = 0;
        if (_comList != null) {
            _comList.Clear();
        } else {
            _comList = new List<string>();
        }

        var ports = SerialPort.GetPortNames();
        foreach (var item in ports) {
            _comList.Add(item);
        }

        _index = _comList.Count - 1;
    }

    /// <summary>
    /// Same as FindComPort() but also stores the baud rate.
    /// </summary>
    public void FindComPort(int _b) {
        _index = 0;
        this._b = _b;
        if (_comList != null) {
            _comList.Clear();
        } else {
            _comList = new List<string>();
        }

        var ports = SerialPort.GetPortNames();
        foreach (var item in ports) {
            _comList.Add(item);
        }
        _index = _comList.Count - 1;

    }
    /// <summary>
    /// Called with each byte from the polling task. For types 0 and 2 a frame runs from '{' (123)
    /// to '}' (125), for type 1 from 0x02 to 0x03. Each byte becomes one char through its code
    /// point, so the frame text keeps the raw byte values. Errors such as a frame too short to
    /// index are caught and logged, and that frame is lost.
    /// </summary>
    void CheckMessage(int a){
        try{
            if (type == 0){
                if (a == 123) {
                    _buffer_check = true;
                    string s = char.ConvertFromUtf32(readByte);
                    stringBuilder.Append(s);
                } else if (a == 125) {
                    _buffer_check = false;
                    string s = char.ConvertFromUtf32(readByte);
                    stringBuilder.Append(s);
                    string _sMSG = stringBuilder.ToString();
                    stringBuilder.Clear();

                    // Type 0: a reply such as {"DEV":451} has 'D' at index 2; both branches mark
                    // the device and publish the frame to SensorData, whose subscriber moves it to
                    // the main thread.
                    if (_sMSG[2].Equals('D')) {
                        _bIsDevice = true;
                        _bIsCheck = true;
                        SensorData.GetData.OnNext(_sMSG);
                    } else {
                        _bIsDevice = true;
                        _bIsCheck = true;
                        SensorData.GetData.OnNext(_sMSG);
                    }
                } else {

                    if (_buffer_check) {
                        string s = char.ConvertFromUtf32(readByte);
                        stringBuilder.Append(s);
                    }
                }
            }else if (type == 1) {
                if (a == 2) {
                    _buffer_check = true;
                    string s = char.ConvertFromUtf32(readByte);
                    stringBuilder.Append(s);
                } else if (a == 3) {
                    _buffer_check = false;
                    string s = char.ConvertFromUtf32(readByte);
                    stringBuilder.Append(s);
                    string _sMSG = stringBuilder.ToString();
                    stringBuilder.Clear();

                    // Type 1: the device counts only when the third byte is 0x60, the same value
                    // as the third byte of the WriteCom query; any complete frame still sets
                    // _bIsCheck, and nothing is published.
                    if (char.ConvertToUtf32(_sMSG, 2) == 0x60) {
                        _bIsDevice = true;
                    }
                    _bIsCheck = true;
                } else {

                    if (_buffer_check) {
                        string s = char.ConvertFromUtf32(readByte);
                        stringBuilder.Append(s);
                    }
                }
            } else if (type == 2) {
                if (a == 123) {
                    _buffer_check = true;
                    string s = char.ConvertFromUtf32(readByte);
                    stringBuilder.Append(s);
                } else if (a == 125) {
                    _buffer_check = false;
                    string s = char.ConvertFromUtf32(readByte);
                    stringBuilder.Append(s);
                    string _sMSG = stringBuilder.ToString();
                    stringBuilder.Clear();

                    // Type 2: a frame like {ARCADE} has 'A' at index 1 and marks the device; every
                    // frame, including key presses, is published to SwitchData.
                    if (_sMSG[1].Equals('A')) {
                        _bIsDevice = true;
                        _bIsCheck = true;
                        SwitchData.GetData.OnNext(_sMSG);
                    } else {
                        SwitchData.GetData.OnNext(_sMSG);
                    }
                } else {

                    if (_buffer_check) {
                        string s = Char.ConvertFromUtf32(readByte);
                        stringBuilder.Append(s);
                    }
                }
            }
        }catch(Exception e) {
            Debug.Log(e);
        }
    }

    /// <summary>
    /// Starts a long-running loop that polls BytesToRead and feeds single bytes to CheckMessage
    /// until cancelled. Any exception ends the loop and sets cancel to null, so the next Open
    /// starts a new task.
    /// </summary>
    void CreateToken() {
        try {
            cancel = new CancellationTokenSource();
            readTask = Task.Factory.StartNew(() => {
                try {
                    while (!cancel.IsCancellationRequested) {
                        if (mySerialPort != null) {
                            if (mySerialPort.IsOpen) {
                                if (mySerialPort.BytesToRead > 0) {
                                    if (type == 1) {
                                        readByte = mySerialPort.ReadByte();

                                        recvByte = recvBuf[readByte];

                                        CheckMessage(readByte);

                                    } else {
                                        readByte = mySerialPort.ReadByte();

                                        recvByte = recvBuf[readByte];

                                        CheckMessage(readByte);
                                    }
                                }
                            }
                        }
                    }
                } catch (Exception) {
                    cancel?.Cancel();
                    cancel = null;
                }

            }, cancel.Token);
        } catch (Exception) {
        }
    }

    /// <summary>
    /// Opens the named port off the main thread so that a slow or failing open does not stall the
    /// coroutine; a call made while the previous open thread is still alive is ignored. On success
    /// it makes sure the polling task exists and sends the first query; on failure the port is
    /// closed, and the next CheckComPort sees no device.
    /// </summary>
    void Open(string _name, int _b) {
        if (thread != null && thread.IsAlive) {
            return;
        }
        thread = null;
        thread = new Thread(
            () => {
                // The \\.\ device-namespace prefix lets Windows open ports numbered above COM9.
                var name = string.Format(@"\\.\{0}", _name);
                try {
                    mySerialPort = new SerialPort(name) {
                        BaudRate = _b,
                        Parity = Parity.None,
                        StopBits = StopBits.One,
                        DataBits = 8
                    };

                    mySerialPort.Open();
                    if (cancel == null) {
                        CreateToken();
                    }
                    WriteCom();
                } catch (Exception) {
                    DisconnectComPort();
                }
            });

        thread.Start();
    }

    /// <summary>
    /// Runs 1.5 s after Open. With no device reply it closes the port and steps to the previous
    /// name: with three names it tries index 2, then 1, then 0, then goes to NEXTFIND. A reply
    /// moves the loop on to periodic re-checking.
    /// </summary>
    void CheckComPort() {
        if (_bIsDevice == false) {
            DisconnectComPort();
            _index--;

            if (_index < 0) {
                eSerial = SERIAL.NEXTFIND;
            } else {
                eSerial = SERIAL.OPEN;
            }
        } else {
            _bIsCheck = true;
            eSerial = SERIAL.DEVCHECK;
        }
    }

    /// <summary>
    /// Sends the query for the current type. It runs on the open thread, so on failure eSerial is
    /// set from that thread and the coroutine goes to NEXTFIND.
    /// </summary>
    public void WriteCom() {
        try {
            if (mySerialPort != null) {
                if (mySerialPort.IsOpen) {
                    if (type == 0) {
                        mySerialPort.Write("Q\n");
                    } else if (type == 2) {
                        mySerialPort.Write("{Q}\n");
                    }else if (type == 1) {
                        Byte[] _byData = new Byte[] { 0x02, 0x01, 96, 0, 0x03};
                        mySerialPort.Write(_byData, 0, _byData.Length);
                    }
                }
            }
        } catch (Exception e) {
            _bIsDevice = false;
            _bIsCheck = false;
            DisconnectComPort();
            Debug.Log(e);
            eSerial = SERIAL.NEXTFIND;
        }
    }

    /// <summary>
    /// Writes raw text if the port is open; errors are only logged and leave the state machine as
    /// it is.
    /// </summary>
    public void WriteCom(string s) {
        try {
            if (mySerialPort != null) {
                if (mySerialPort.IsOpen) {
                    mySerialPort.Write(s);
                }
            }
        } catch (Exception e) {
            Debug.Log(e);
        }
    }

    public void WriteCom(byte[] s) {
        try {
            if (mySerialPort != null) {
                if (mySerialPort.IsOpen) {
                    mySerialPort.Write(s, 0, s.Length);
                }
            }
        } catch (Exception e) {
            Debug.Log(e);
        }
    }

    /// <summary>
    /// Re-query step of the keep-alive: sends the query, clears _bIsCheck and hands over to
    /// FINDDEV, so a reply in the next 1.5 s sets _bIsCheck again. The type 1 query differs from
    /// the WriteCom one only in its third byte.
    /// </summary>
    void CheckWriteCom() {
        try {
            if (mySerialPort != null) {
                if (mySerialPort.IsOpen) {
                    if (type == 0) {
                        mySerialPort.Write("Q\n");
                    } else if (type == 2) {
                        mySerialPort.Write("{Q}\n");
                    } else if (type == 1) {
                        Byte[] _byData = new Byte[] { 0x02, 0x01, 97, 0, 0x03 };
                        mySerialPort.Write(_byData, 0, _byData.Length);
                    }
                }
            }
            _bIsCheck = false;
            eSerial = SERIAL.FINDDEV;
        } catch (Exception) {
            _bIsDevice = false;
            _bIsCheck = false;
            DisconnectComPort();
            eSerial = SERIAL.FINDDEV;
        }
    }

    /// <summary>
    /// If no reply arrived since CheckWriteCom, the device is dropped and a full rescan follows;
    /// otherwise the DEVCHECK/FINDDEV cycle repeats, re-querying about every 3 s.
    /// </summary>
    void CheckDevice() {
        if (_bIsCheck == false) {
            _bIsDevice = false;
            DisconnectComPort();
            eSerial = SERIAL.NEXTFIND;
        } else {
            eSerial = SERIAL.DEVCHECK;
        }
    }

    /// <summary>
    /// Main loop, run as a coroutine with one state step per frame. fCheckTime is shared by the
    /// timed states and reset at each timed transition. Setting WAIT before a check method runs
    /// lets that method choose the next state.
    /// </summary>
    public IEnumerator CoSerialPort(int _b) {
        _index = 0;
        this._b = _b;
        eSerial = SERIAL.FIND;
        float fCheckTime = 0.0f;

        while (true) {
            yield return null;
            if (eSerial == SERIAL.FIND) {
                FindComPort();
                eSerial = SERIAL.OPEN;
            } else if (eSerial == SERIAL.OPEN) {
                // With no ports, Open is skipped; CheckComPort then finds no device, _index drops
                // below 0 and the loop goes to NEXTFIND.
                if (_comList.Count > 0) {
                    Open(_comList[_index], _b);
                }
                eSerial = SERIAL.CHECK;
            } else if (eSerial == SERIAL.CHECK) {
                fCheckTime += Time.deltaTime;
                if (fCheckTime > 1.5f) {
                    eSerial = SERIAL.WAIT;
                    fCheckTime = 0.0f;
                    CheckComPort();
                }
            } else if (eSerial == SERIAL.READ) {

            } else if (eSerial == SERIAL.WAIT) {

            } else if (eSerial == SERIAL.DEVCHECK) {
                fCheckTime += Time.deltaTime;
                if (fCheckTime > 1.5f) {
                    eSerial = SERIAL.WAIT;
                    fCheckTime = 0.0f;
                    CheckWriteCom();
                }
            } else if (eSerial == SERIAL.FINDDEV) {
                fCheckTime += Time.deltaTime;
                if (fCheckTime > 1.5f) {
                    eSerial = SERIAL.WAIT;
                    fCheckTime = 0.0f;
                    CheckDevice();
                }
            } else if (eSerial == SERIAL.NEXTFIND) {
                fCheckTime += Time.deltaTime;
                // After a lost device or an empty scan, waits 6 s before rescanning from the last
                // port name.
                if (fCheckTime > 6.0f) {
                    fCheckTime = 0.0f;
                    FindComPort();
                    eSerial = SERIAL.OPEN;
                }
            }
        }
    }
}
