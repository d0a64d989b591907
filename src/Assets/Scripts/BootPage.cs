/*
 * Drives the boot and waiting panel. StartA caches the panel's status text, device label and exit
 * button. The other methods switch the status line between waiting, connect, ready and start
 * messages. While the panel is shown, it passes its own touch and key handlers to the sensor and
 * switch sources. A tap on the exit button or an S or SM key sets the result to 2, and callers
 * read it by polling Proc. Going to wait or disconnect mode also clears the shared shot and
 * overlay pages.
 */
using System;
using System.Timers;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

public class BootPage : Singleton<BootPage>
{
	private GameObject _objBootPanel;

	private Text _textInfo;
	/// <summary>
	/// Entries are picked by position; index 5 is the waiting-for-server line used by StartShow and
	/// DisconnectNetwork.
	/// </summary>
	private string[] _sArrayInfo = {
		""
		,"loing.\n"
		,"loing..\n"
		,"loing...\n"
		,"load complete. Please wait...\n"
		,"WAITING FOR SERVER\n"
	};

	string _sConnect = "CONNECT\n";
	string _sReady = "SHOOTER READY\n";
	string _sStart = "WAIT FOR START\n";

	/// <summary>
	/// The result read through Proc: 0 while idle, 2 once exit is asked for.
	/// </summary>
	private int _nRet;

	private Text _txtDeviceNumber;

	//EXIT
	private GameObject exitButtonObject;
	private Text verText;

	public void StartA()
	{
		_objBootPanel = GameObject.Find("Boot Panel");

		_textInfo = _objBootPanel.transform.Find("Back Tiled Image/System Text").GetComponent<Text>();
		
		_txtDeviceNumber = GameObject.Find("Device Number Text").GetComponent<Text>();

		exitButtonObject = GameObject.Find("Exit Button");
		verText = GameObject.Find("Ver Text").GetComponent<Text>();
		// Shows the build version taken from Application.version.
		verText.text = string.Format("VER : {0}(SLAVE)", Application.version);
		SetShowExitButton(false);

		_nRet = 0;
	}

	public void SetActive(bool bIsActive)
	{
		_objBootPanel.SetActive(bIsActive);
	}

	public void StartShow()
	{
		_nRet = 0;
		SetActive(true);
		_textInfo.text = _sArrayInfo[5];
		SetShowExitButton(true);

		//OnCallbackTouchg
		Singleton<SensorData>.Instance.OnCallbackTouchEnded(OnTouchEnded);
		//OnCallbackKey
		Singleton<SwitchData>.Instance.OnCallbackKeyEnded(OnKeyEnded);
	}

	/// <summary>
	/// Waits one frame before reading the device index, then pads it to two digits. For example, 7
	/// becomes "SLAVE 07".
	/// </summary>
	internal IEnumerator ShowDeviceText()
	{
		yield return null;
		_txtDeviceNumber.text = string.Format("SLAVE {0:D2}", Singleton<UdpSocketUnirx>.Instance._nDeviceIndex);
	}

	public IEnumerator ConnectNetwork()
	{
		_textInfo.text = _sConnect;
		// The connect line stays up for two seconds before the start prompt replaces it.
		yield return new WaitForSeconds(2.0f);
		_textInfo.text = _sStart;
	}

	public void WaitMode()
	{
		SetActive(true);
		_textInfo.text = _sReady; //"SHOOTER READY\n";

		//OnCallbackTouchg
		Singleton<SensorData>.Instance.OnCallbackTouchEnded(OnTouchEnded);
		//OnCallbackKey
		Singleton<SwitchData>.Instance.OnCallbackKeyEnded(OnKeyEnded);

		Singleton<ShotPage>.Instance.AllClear(true);
		Singleton<OverlayPage>.Instance.Close();
	}

	public void DisconnectNetwork()
	{
		// The index is zeroed first, so the label written at the end reads "SLAVE 00".
		Singleton<UdpSocketUnirx>.Instance._nDeviceIndex = 0;

		SetActive(true);

		Singleton<ShotPage>.Instance.AllClear(true);
		Singleton<OverlayPage>.Instance.Close();

		//OnCallbackTouchg
		Singleton<SensorData>.Instance.OnCallbackTouchEnded(OnTouchEnded);
		//OnCallbackKey
		Singleton<SwitchData>.Instance.OnCallbackKeyEnded(OnKeyEnded);

		_textInfo.gameObject.SetActive(true);
		_textInfo.text = _sArrayInfo[5];

		_txtDeviceNumber.text = string.Format("SLAVE {0:D2}", Singleton<UdpSocketUnirx>.Instance._nDeviceIndex);
	}

	public void Close()
	{
		SetActive(false);
	}

	public bool GetActive()
	{
		return _objBootPanel.activeSelf;
	}

	public void OnTouchEnded(float _fX, float _fY, bool show)
	{
		Vector3 vector3 = new Vector3(_fX, _fY, 0);
		OnTouchEnded(vector3, show);
	}
	public void OnTouchEnded(Vector3 vector3, bool show)
	{
		ShootChecker(vector3, show);
	}
	
	private void ShootChecker(Vector3 vector3, bool show)
	{
		// Any object that is hit plays the button click, but only one named exactly "Exit Button"
		// changes the result.
		GameObject gameObject = GPUtils.GetCilckGameObject2D(vector3, Camera.main);
		if (null != gameObject)
		{
			SingletonA<AudioPlayer>.Instance.Play("Etc", "Button");
			if (gameObject.name.Equals("Exit Button"))
			{
				_nRet = 2;
			}
		}
	}

	public void OnKeyEnded(string _skey)
	{
		SingletonA<AudioPlayer>.Instance.Play("Etc", "Button");
		// S and SM both ask for exit; any other key only plays the click.
		if (_skey.Equals("S"))
		{
			_nRet = 2;
		}
		else if (_skey.Equals("SM"))
		{
			_nRet = 2;
		}
	}

	public int Proc()
	{
		return _nRet;
	}

	public void SetShowExitButton(bool b)
	{
		exitButtonObject.SetActive(b);
	}
}
