/*
 * Wraps the overlay panel and its animated info text, so other pages can show or hide either one
 * and set the text. StartA must run first to find the panel, its text and the text's animator.
 */
using System.Timers;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

public class OverlayPage : Singleton<OverlayPage>
{
	private GameObject _objOverlayPanel;

	private Text _infoText;
	private GameObject _objInfoText;

	Animator animator;
	
	public void StartA()
	{
		_objOverlayPanel = GameObject.Find("Overlay Panel");
		_infoText = _objOverlayPanel.transform.Find("Info Text").GetComponent<Text>();
		animator = _infoText.GetComponent<Animator>();
		_objInfoText = _infoText.gameObject;

		_objInfoText.SetActive(true);
		// Centres the panel on its parent's origin and makes the text visible by default.
		_objOverlayPanel.transform.localPosition = Vector3.zero;
	}

	public void SetText(string _s, int _n)
	{
		// Mode 2 plays the text animation at normal speed; any other value doubles the speed.
		if (2 == _n)
		{
			animator.speed = 1.0f;
		}
		else
		{
			animator.speed = 2.0f;
		}

		_infoText.text = _s;
	}

	public void SetActive(bool bIsActive)
	{
		_objOverlayPanel.SetActive(bIsActive);
	}

	public bool GetActive()
	{
		return _objOverlayPanel.activeSelf;
	}

	public void Close()
	{
		SetActive(false);
	}

	public void SetTextActive(bool bIsActive)
	{
		// Hides or shows only the text; the panel keeps its own state.
		_objInfoText.SetActive(bIsActive);
	}

	public bool GetTextActive()
	{
		return _objInfoText.activeSelf;
	}

	public void TextClose()
	{
		SetTextActive(false);
	}
}
