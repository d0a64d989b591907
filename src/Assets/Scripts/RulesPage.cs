/*
 * Shows the rules panel and turns touches and keys into a result that callers poll through Proc: 1
 * to go on, 2 to go back. StartShow clears the shot marks, shows the panel and passes this page's
 * handlers to the sensor and switch sources.
 */
using System;
using System.Timers;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

public class RulesPage : Singleton<RulesPage>
{
	private GameObject _objRulesPanel;
	private int _nRet;
	
	public void StartA()
	{
		_objRulesPanel = GameObject.Find("Rules Panel");
		_nRet = 0;
	}

	public void SetActive(bool bIsActive)
	{
		_objRulesPanel.SetActive(bIsActive);
	}

	public void StartShow()
	{
		_nRet = 0;
		SetActive(true);
		Singleton<ShotPage>.Instance.AllClear(true);

		//OnCallbackTouchg
		Singleton<SensorData>.Instance.OnCallbackTouchEnded(OnTouchEnded);
		//OnCallbackKey
		Singleton<SwitchData>.Instance.OnCallbackKeyEnded(OnKeyEnded);
	}

	public void Close()
	{
		SetActive(false);
	}

	public bool GetActive()
	{
		return _objRulesPanel.activeSelf;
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
		//터치횟수
		PlayerData._nTouchCount++;

		// Every touch is counted, including touches on buttons.
		GameObject gameObject = GPUtils.GetCilckGameObject2D(vector3, Camera.main);
		if (show)
		{
			// When show is set, a shot mark is drawn at the touch point whether or not anything
			// was hit.
			Singleton<ShotPage>.Instance.CreateShot(false, false, vector3, 0);
		}

		if (null != gameObject)
		{
			SingletonA<AudioPlayer>.Instance.Play("Etc", "Button");
			// The choice is made by tag, not by name; a hit object with any other tag only plays
			// the click.
			if (gameObject.tag.Equals("Next"))
			{
				_nRet = 1;
			}
			else if (gameObject.tag.Equals("Back"))
			{
				_nRet = 2;
			}
		}
		else
		{
			// A touch that hits nothing plays a miss sound instead of the click.
			SingletonA<AudioPlayer>.Instance.Play("MissA", "MissA1");
		}
	}

	public void OnKeyEnded(string _skey)
	{
		// The click plays for every key, including keys that change nothing.
		SingletonA<AudioPlayer>.Instance.Play("Etc", "Button");
		if (_skey.Equals("SM"))
		{
			_nRet = 2;
		}
		else if (_skey.Equals("S"))
		{
			// S and M both go on, while SM goes back.
			_nRet = 1;
		}
		else if (_skey.Equals("M"))
		{
			_nRet = 1;
		}
	}

	public int Proc()
	{
		return _nRet;
	}
}
