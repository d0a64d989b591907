/*
 * Shows a disconnect overlay with a spinning loading image until the connection is marked done
 * through IsHide. On Android the overlay is hidden at once. On other platforms, two coroutines
 * check IsHide each frame: one spins the image, and the other hides the overlay and stops the
 * spinner once IsHide turns true.
 */
using UnityEngine;
using System.Collections;
using System;


public class ConnectPanel : Singleton<ConnectPanel>
{
	private GameObject m_disconnectImage;
	private GameObject m_lodingProgresstImage;
	
	public float fSpeed = -600f;

	public bool IsHide = false;

	private IEnumerator enumerator_connect = null;
	private IEnumerator enumerator_disconnect = null;

	private IEnumerator coLoingProgress = null;

	public void StartA()
	{
		m_disconnectImage = GameObject.Find("UI Disconnect Image");
		m_lodingProgresstImage = m_disconnectImage.transform.Find("Loding Progress Image").gameObject;

		if(Application.platform == RuntimePlatform.Android)
		{
			ConnectSerialPort();
		}
		else
		{
			// Stops any earlier run, so a repeated StartA does not leave two polling coroutines
			// side by side.
			if(null != enumerator_connect)
			{
				StopCoroutine(enumerator_connect);
			}

			enumerator_connect = ConnectChecked();
			StartCoroutine(enumerator_connect);

			if(null != coLoingProgress)
			{
				StopCoroutine(coLoingProgress);
			}

			coLoingProgress = CoLodingProgress();
			StartCoroutine(coLoingProgress);
		}
		
		LockCursor(true);
	}
	public void LockCursor(bool _lock)
	{
	}

	IEnumerator ConnectChecked()
	{
		yield return null;
		while(!IsHide)
		{
			yield return null;
		}

		if(IsHide)
		{
			ConnectSerialPort();
		}
	}

	IEnumerator DisconnectChecked()
	{
		yield return null;
		// Mirrors ConnectChecked: it waits for IsHide to turn false, then shows the overlay again.
		while(IsHide)
		{
			yield return null;
		}

		if(!IsHide)
		{
			DisconnectSerialPort();
		}
	}

	public void ConnectSerialPort()
	{
		if(m_disconnectImage.activeSelf)
		{
			m_disconnectImage.SetActive(false);
		}

		// On Android the spinner coroutine was never started, so this stop is skipped there.
		if(null != coLoingProgress)
		{
			StopCoroutine(coLoingProgress);
		}

		m_lodingProgresstImage.transform.Rotate(0f, 0f, 0f);
	}

	public void DisconnectSerialPort()
	{
		if(false == m_disconnectImage.activeSelf)
		{
			m_disconnectImage.SetActive(true);
		}
	}

	//Loding Progress
	IEnumerator CoLodingProgress()
	{
		yield return null;
		while(!IsHide)
		{
			// fSpeed is in degrees per second. At -600 and 60 frames per second, the image turns
			// about 10 degrees each frame.
			m_lodingProgresstImage.transform.Rotate(0f, 0f, fSpeed * Time.deltaTime);
			yield return null;
		}
	}
}
