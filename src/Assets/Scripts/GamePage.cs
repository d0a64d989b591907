/*
 * Runs the shooting game panel. It shows one of four target pages, forwards shots to it, reports
 * the outcome over UDP and handles an on-screen menu. StartA must run first: it caches the menu
 * objects and starts two endless coroutines. One checks the active target page every frame; the
 * other sends hit and miss counts every 0.06 seconds while sending is on. StartShow either runs a
 * standby countdown before shooting opens or opens shooting at once. Callers poll Proc for the
 * result: 1 when the game stops, 2 for the CP menu choice, 3 for the SM key.
 */
using System;
using System.Timers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

public class GamePage : Singleton<GamePage>
{
	/// <summary>
	/// A to D stand for target indexes 0 to 3, as set in ShowTarget. The other values drive the
	/// checking loop in CoTypeCheckProc.
	/// </summary>
	public enum GAME_STATE
	{
		A,
		B,
		C,
		D,
		READY,
		START,
		PLAY,

		WAIT,
		END,
		CLEAR,
	}
	/// <summary>
	/// Static, so the state is shared through the type rather than held by this instance.
	/// </summary>
	public static GAME_STATE eGAME_STATE;

	private GameObject _objGamePanel;

	/// <summary>
	/// Index 0 is the standby text shown during the countdown.
	/// </summary>
	private string[] _sTexts = {"STAND BY", "GOOD", "TIME OUT", "END"};

	bool _bIsTimer;
	private int _nRet;

	/// <summary>
	/// Gates scoring: shots are counted and forwarded only while this is true. Menu, CP and exit
	/// taps work regardless.
	/// </summary>
	bool _bIsShootStart;
	/// <summary>
	/// Read by LoopDataSend; while true, hit and miss counts go out every 0.06 seconds.
	/// </summary>
	bool _bIsSendPlayerData;

	private WaitForSeconds _startWaitForSeconds;
	private WaitForSeconds _randomWaitForSeconds;

	/// <summary>
	/// Kept so that ShootChecker forwards shots to the same target page that ShowTarget opened.
	/// </summary>
	private int _nShowTargetIndex;

	private IEnumerator enumerator;

	public void StartA()
	{
		_objGamePanel = GameObject.Find("Game Panel");
		
		_bIsTimer = false;

		//1/2초 딜레이
		_startWaitForSeconds = new WaitForSeconds(0.5f);

		PlayerData.ResetPlayerData();

		eGAME_STATE = GAME_STATE.READY;

		animMenuButton = GameObject.Find("Menu Buttons").GetComponent<Animator>();

		transformMenuButton = animMenuButton.transform.Find("Menu Button");
		m_goSelectImages = new GameObject[1];
		m_goSelectImages[0] = transformMenuButton.Find("CP Button/CP Select Image").gameObject;

		animMenuButton.gameObject.SetActive(false);


		// Both coroutines loop forever, so each further StartA call would add a second copy of
		// each.
		StartCoroutine(CoTypeCheckProc());

		StartCoroutine(LoopDataSend());
	}

	public void SetActive(bool bIsActive)
	{
		_objGamePanel.SetActive(bIsActive);
	}

	public bool GetActive()
	{
		return _objGamePanel.activeSelf;
	}

	public void StartShow(bool _bIsFirst, int _nTargetIndex)
	{
		_bIsShootStart = false;

		_nRet = 0;
		Singleton<ShotPage>.Instance.AllClear(true);
		SetActive(true);
		//OnCallbackKey
		Singleton<SwitchData>.Instance.OnCallbackKeyEnded(OnKeyEnded);
		//OnCallbackTouchg
		Singleton<SensorData>.Instance.OnCallbackTouchEnded(OnTouchEnded);

		//GC Test
		GC.Collect();

		// A first start runs the CoProc countdown, which opens shooting after a delay. Otherwise
		// shooting opens at once, and an open menu is collapsed to its default look.
		if (_bIsFirst)
		{
			StartCoroutine(CoProc());
		}
		else
		{
			if (true == isMenuOn)
			{
				isMenuOn = !isMenuOn;
				animMenuButton.Play("MenuButton_Default");
			}

			_bIsShootStart = true;
			_bIsSendPlayerData = true;

			Singleton<OverlayPage>.Instance.SetActive(false);
		}

		//ShowRules
		ShowTarget(_nTargetIndex);
	}
	
	public void ShowTarget(int _nIndex)
	{
		_nShowTargetIndex = _nIndex;

		// All four pages are closed first, so only the chosen one stays visible. An index outside
		// 0 to 3 leaves none open and the state unchanged.
		TargetAllClose();

		switch (_nIndex)
		{
			case 0:
				eGAME_STATE = GAME_STATE.A;
				Singleton<TargetTypeAPage>.Instance.StartShow();
				break;
			case 1:
				eGAME_STATE = GAME_STATE.B;
				Singleton<TargetTypeBPage>.Instance.StartShow();
				break;
			case 2:
				eGAME_STATE = GAME_STATE.C;
				Singleton<TargetTypeCPage>.Instance.StartShow();
				break;
			case 3:
				eGAME_STATE = GAME_STATE.D;
				Singleton<TargetTypeDPage>.Instance.StartShow();
				break;
		}
	}

	void TargetAllClose()
	{
		Singleton<TargetTypeAPage>.Instance.Close();
		Singleton<TargetTypeBPage>.Instance.Close();
		Singleton<TargetTypeCPage>.Instance.Close();
		Singleton<TargetTypeDPage>.Instance.Close();
	}

	private IEnumerator CoTypeCheckProc()
	{
		// Checks once per frame. When the current target page's Proc returns 1, the state moves to
		// WAIT, shooting stops and command 301 is sent. Because WAIT matches none of the target
		// branches, the command goes out only once.
		while (true)
		{
			yield return null;
			if (GAME_STATE.A == eGAME_STATE)
			{
				if (1 == Singleton<TargetTypeAPage>.Instance.Proc())
				{
					eGAME_STATE = GAME_STATE.WAIT;
					_bIsShootStart = false;

					JObject jObject = new JObject();
					jObject.Add("cmd", 301);
					Singleton<UdpSocketUnirx>.Instance.UdpSend(jObject.ToString());
				}
			}
			else if (GAME_STATE.B == eGAME_STATE)
			{
				if (1 == Singleton<TargetTypeBPage>.Instance.Proc())
				{
					eGAME_STATE = GAME_STATE.WAIT;
					_bIsShootStart = false;

					JObject jObject = new JObject();
					jObject.Add("cmd", 301);
					Singleton<UdpSocketUnirx>.Instance.UdpSend(jObject.ToString());
				}
			}
			else if (GAME_STATE.C == eGAME_STATE)
			{
				if (1 == Singleton<TargetTypeCPage>.Instance.Proc())
				{
					eGAME_STATE = GAME_STATE.WAIT;
					_bIsShootStart = false;

					JObject jObject = new JObject();
					jObject.Add("cmd", 301);
					Singleton<UdpSocketUnirx>.Instance.UdpSend(jObject.ToString());
				}
			}
			else if (GAME_STATE.D == eGAME_STATE)
			{
				if (1 == Singleton<TargetTypeDPage>.Instance.Proc())
				{
					eGAME_STATE = GAME_STATE.WAIT;
					_bIsShootStart = false;

					JObject jObject = new JObject();
					jObject.Add("cmd", 301);
					Singleton<UdpSocketUnirx>.Instance.UdpSend(jObject.ToString());
				}
			}
			else if (GAME_STATE.CLEAR == eGAME_STATE)
			{
				// CLEAR and END simply fall back to WAIT.
				eGAME_STATE = GAME_STATE.WAIT;
			}
			else if (GAME_STATE.END == eGAME_STATE)
			{
				eGAME_STATE = GAME_STATE.WAIT;
			}
			else if (GAME_STATE.READY == eGAME_STATE)
			{
				// READY moves to WAIT on the first checked frame, resetting player data once more
				// after StartA.
				eGAME_STATE = GAME_STATE.WAIT;

				PlayerData.ResetPlayerData();
			}
		}
	}

	private IEnumerator CoProc()
	{
		// Puts the menu back to its closed look and zeroes the menu tap count before the
		// countdown.
		isMenuOn = false;
		animMenuButton.Play("MenuButton_Default");
		nMenuHitCount = 0;
		
		Singleton<OverlayPage>.Instance.SetActive(true);
		// Mode 2 plays the overlay text animation at normal speed.
		Singleton<OverlayPage>.Instance.SetText(_sTexts[0], 2);

		//Timer ON
		Singleton<TimerPage>.Instance.SetActive(true);
		Singleton<TimerPage>.Instance.StartShow();

		yield return _startWaitForSeconds;

		//Ready
		SingletonA<AudioPlayer>.Instance.Play("Etc", "standby");

		//랜덤시간 2 ~ 3초.
		float fTimeWait = UnityEngine.Random.Range(20, 30);
		// The integer Random.Range excludes its upper bound, so this gives 20 to 29 tenths, a wait
		// of 2.0 to 2.9 seconds.
		fTimeWait = fTimeWait * 0.1f;

		_randomWaitForSeconds = new WaitForSeconds(fTimeWait);
		yield return _randomWaitForSeconds;
		_randomWaitForSeconds = null;

		Singleton<OverlayPage>.Instance.SetActive(false);
		SingletonA<AudioPlayer>.Instance.Play("Etc", "Beep");

		//Up Timer Text
		Singleton<TimerPage>.Instance.SetUpText();

		// On a first start, shots begin counting only here, after the overlay is hidden and the
		// beep has played.
		_bIsShootStart = true;
		_bIsSendPlayerData = true;
	}

	public void Close()
	{
		// Stops scoring at once; hiding the panel does not stop the coroutines started in StartA.
		_bIsShootStart = false;

		SetActive(false);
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
		//메뉴 버튼 체크
		GameObject gameObject = GPUtils.GetCilckGameObject2D(vector3, Camera.main);
		if (null != gameObject)
		{
			// These button checks come before the shooting gate, so menu, CP and exit taps work
			// during the countdown and after the game stops. "Menu Button" is tested first, and
			// "CP" matches any name containing it.
			if (gameObject.name.Contains("Menu Button"))
			{
				SingletonA<AudioPlayer>.Instance.Play("Etc", "Button");

				nMenuHitCount++;

				if (false == isMenuOn)
				{
					animMenuButton.Play("MenuButton_Spread", -1, 0.0f);
				}
				else
				{
					animMenuButton.Play("MenuButton_Back", -1, 0.0f);
				}

				// Flips the menu state after choosing the spread or back clip, played from its
				// start. The single select image at index 0 is always reselected.
				isMenuOn = !isMenuOn;
				
				AllUnSelectImage();

				nSelectIndex = 0;
				m_goSelectImages[nSelectIndex].SetActive(true);
				return;
			}
			else if (gameObject.name.Contains("CP"))
			{
				SingletonA<AudioPlayer>.Instance.Play("Etc", "Button");
				AllUnSelectImage();

				nSelectIndex = 0;
				m_goSelectImages[nSelectIndex].SetActive(true);

				_nRet = 2;
				return;
			}
			else if (gameObject.name.Equals("Exit Button"))
			{
				SingletonA<AudioPlayer>.Instance.Play("Etc", "Button");
				// Exit sets the main script's state rather than this page's result.
				MainScript.eGAME_STATE = MainScript.GAME_STATE.END;
				return;
			}
		}

		if (false == _bIsShootStart)
			return;

		// Once StopGame has set the result to 1, further shots are ignored.
		if (1 == _nRet)
			return;

		//터치횟수
		PlayerData._nTouchCount++;
		//슛팅횟수
		PlayerData._nShootCount++;
		// The shot that brings the count to 1 closes the countdown timer if it is still showing.
		if (1 == PlayerData._nShootCount)
		{
			if (Singleton<TimerPage>.Instance.GetActive())
			{
				Singleton<TimerPage>.Instance.Close();
			}
		}
		
		switch (_nShowTargetIndex)
		{
			case 0:
				Singleton<TargetTypeAPage>.Instance.ShootChecker(vector3, show);
				break;
			case 1:
				Singleton<TargetTypeBPage>.Instance.ShootChecker(vector3, show);
				break;
			case 2:
				Singleton<TargetTypeCPage>.Instance.ShootChecker(vector3, show);
				break;
			case 3:
				Singleton<TargetTypeDPage>.Instance.ShootChecker(vector3, show);
				break;
			default:
				break;
		}
	}

	private void ShootCountCheck()
	{
		// Ends the game once the shot count reaches the limit. For example, a limit of 10 stops
		// the game on the tenth counted shot.
		if (PlayerData._nShootCount >= PlayerData._nLimitShootCount)
		{
			StopGame();
		}
	}

	private void StopGame()
	{
		Singleton<OverlayPage>.Instance.SetActive(true);
		// Shows the overlay with blank text; mode 0 sets the faster animation speed.
		Singleton<OverlayPage>.Instance.SetText("", 0);

		//All Stop
		StopTimer();
		//Shooting pause
		_bIsShootStart = false;

		_nRet = 1;
	}

	private void Timer()
	{
		if (false == _bIsTimer)
			return;
		// StartTimer runs this every 0.01 seconds, so a limit of 1000 ends the game after about 10
		// seconds.
		PlayerData._nTimerCount++;

		if (PlayerData._nTimerCount >= PlayerData._nLimiteTimerCount)
		{
			StopGame();
		}
	}

	internal IEnumerator StopSend()
	{
		yield return new WaitForSeconds(1.0f);
		// Sending continues for one more second, about 16 sends at the 0.06 second rate, before
		// the loop goes quiet.
		_bIsSendPlayerData = false;
	}

	private void StartTimer()
	{
		_bIsTimer = true;
		// Invoked by method name, so renaming Timer would stop it from running. CancelInvoke in
		// StopTimer relies on the same name.
		InvokeRepeating("Timer", 0, 0.01f);
	}

	private void StopTimer()
	{
		_bIsTimer = false;
		CancelInvoke("Timer");
	}

	public void OnKeyEnded(string keys)
	{
		// Keys are ignored while the game panel is hidden.
		if (false == _objGamePanel.activeSelf)
			return;

		if (0 == keys.CompareTo("S"))
		{
			SingletonA<AudioPlayer>.Instance.Play("Etc", "Button");
			// With the menu open, S confirms the selection; index 0 gives result 2, the same as
			// tapping CP. With the menu closed, S opens it and selects index 0.
			if (isMenuOn)
			{
				if (nSelectIndex == 0)
				{
					_nRet = 2;
				}
			}
			else
			{
				animMenuButton.Play("MenuButton_Spread", -1, 0.0f);

				isMenuOn = !isMenuOn;
				nSelectIndex = 0;
				AllUnSelectImage();
				m_goSelectImages[nSelectIndex].SetActive(true);
			}
		}

		if (0 == keys.CompareTo("M"))
		{
			SingletonA<AudioPlayer>.Instance.Play("Etc", "Button");
			if (isMenuOn)
			{
				animMenuButton.Play("MenuButton_Back", -1, 0.0f);

				isMenuOn = !isMenuOn;
			}
		}

		// SM gives result 3 whatever state the menu is in.
		if (0 == keys.CompareTo("SM"))
		{
			SingletonA<AudioPlayer>.Instance.Play("Etc", "Button");
			_nRet = 3;
		}

		if (0 == keys.CompareTo("L"))
		{
			SelectButton(false);
			SingletonA<AudioPlayer>.Instance.Play("Etc", "Move");
		}

		if (0 == keys.CompareTo("R"))
		{
			SelectButton(true);
			SingletonA<AudioPlayer>.Instance.Play("Etc", "Move");
		}
	}

	public void CmdLine(int n)
	{
		// Both branches start target 0: a value of 0 skips the countdown, and any other value runs
		// it.
		if (0 == n)
		{
			StartShow(false, 0);
		}
		else
		{
			StartShow(true, 0);
		}
	}

	public void CommandLine(string _sMessage)
	{
		// Expects numeric "cmd" and "gindex" fields; a missing field or a non-number throws out of
		// this method. For example, {"cmd":3,"gindex":2} opens target index 2, state C, at once
		// without a countdown.
		JObject jObject = JObject.Parse(_sMessage);
		int nCommand = int.Parse(jObject["cmd"].ToString());
		int nData = int.Parse(jObject["gindex"].ToString());

		switch (nCommand)
		{
			case 0: //게임 시작
				StartShow(true, nData);
				break;

			case 1: //기본 타겟 세팅
			case 2: //기본 타겟에서 1~3까지 시작
				// Commands 1 and 2 are accepted but change nothing.
				break;

			case 3: //퍼포먼스 미리시작
				StartShow(false, nData);
				break;

			default:
				break;
		}
	}

	private IEnumerator LoopDataSend()
	{
		WaitForSeconds second = new WaitForSeconds(0.06f);
		while (true)
		{
			if (_bIsSendPlayerData)
			{
				JObject jObject = new JObject();
				jObject.Add("cmd", 302);
				jObject.Add("hit", PlayerData._nHitCount);
				jObject.Add("miss", PlayerData._nMissCount);
				// Send failures are swallowed so the loop keeps running.
				try
				{
					Singleton<UdpSocketUnirx>.Instance.UdpSend(jObject.ToString());
				}
				catch { };
			}
			yield return second;
		}

	}

	public int Proc()
	{
		return _nRet;
	}

	#region Menu
	bool isMenuOn = false;
	Animator animMenuButton;

	/// <summary>
	/// Closes the menu and gives result 3, the same result as the SM key.
	/// </summary>
	private void ClearButtonAction()
	{
		animMenuButton.Play("MenuButton_Default");
		isMenuOn = false;
		_nRet = 3;
	}

	private IEnumerator BackButtonAction()
	{
		animMenuButton.Play("MenuButton_Default");
		isMenuOn = false;
		_nRet = 3;
		yield return null;
	}

	/// <summary>
	/// Holds the one image filled in by StartA, so the selection index can only ever be 0.
	/// </summary>
	GameObject[] m_goSelectImages = null;

	private void AllUnSelectImage()
	{
		for (int i = 0; i < m_goSelectImages.Length; i++)
		{
			m_goSelectImages[i].SetActive(false);
		}
	}

	int nSelectIndex = 0;

	private void SelectButton(bool up)
	{
		if (false == isMenuOn)
			return;

		AllUnSelectImage();

		if (up)
		{
			nSelectIndex++;
			// With a single image, a move in either direction clamps back to 0.
			if (nSelectIndex > 0)
			{
				nSelectIndex = 0;
			}
		}
		else
		{
			nSelectIndex--;
			if (nSelectIndex < 0)
			{
				nSelectIndex = 0;
			}
		}
		m_goSelectImages[nSelectIndex].SetActive(true);
	}
	#endregion

	#region Sight
	
	Transform transformMenuButton;

	int nMenuHitCount = 0;
	#endregion

	internal void HideMenuButton(bool hide)
	{
		// Hides or shows the whole menu root, not only its buttons.
		animMenuButton.gameObject.SetActive(!hide);
	}
}
