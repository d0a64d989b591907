/*
 * Loads sound clips from Resources folders into per-group child objects under the scene's
 * "AudioPlayer" object, then plays, stops or queries them by group and clip name. Load must run
 * for a group before Play, Stop or IsPlaying can find anything in it. A lookup that finds no match
 * does nothing, or returns false.
 */
using System;
using System.Text;
using UnityEngine;

public class AudioPlayer : SingletonA<AudioPlayer>
{
	private GameObject m_goAudioPlayer;
	private StringBuilder m_strBuilder;

	/// <summary>
	/// A scene object named "AudioPlayer" must exist when the singleton is first built, because
	/// every loaded group is parented under it.
	/// </summary>
	private AudioPlayer()
	{
		m_goAudioPlayer = GameObject.Find("AudioPlayer");
		m_strBuilder = new StringBuilder();
	}

	public void Release()
	{
		m_strBuilder = null;
	}

	public void Load(string groupName)
	{
		// The one builder is reused, so setting its length to zero clears the last path. For
		// example, "Etc" becomes "Audio/Etc".
		m_strBuilder.Length = 0;
		m_strBuilder.Append("Audio/");
		m_strBuilder.Append(groupName);

		UnityEngine.Object[] uos = Resources.LoadAll(m_strBuilder.ToString());
		// An empty or missing folder creates no group object, so lookups in that group find
		// nothing.
		if (uos.Length == 0)
			return;

		GameObject goSound = new GameObject();
		goSound.name = groupName;
		for (int i = 0; i < uos.Length; i++)
		{
			// Each clip gets its own AudioSource on the shared group object, so sounds from one
			// group can play at the same time.
			AudioSource audioSource = goSound.AddComponent<AudioSource>();
			audioSource.playOnAwake = false;
			audioSource.clip = uos[i] as AudioClip;
		}
		GPUtils.AddChild(m_goAudioPlayer, goSound);
	}

	public AudioSource FindAudioSource(string groupName, string soundName)
	{
		Transform transform = m_goAudioPlayer.transform.Find(groupName);
		if (null != transform)
		{
			AudioSource[] audioSource = transform.gameObject.GetComponents<AudioSource>();

			for (int i = 0; i < audioSource.Length; i++)
			{
				// Sources are matched by the clip's asset name.
				if (audioSource[i].clip.name == soundName)
					return audioSource[i];
			}
		}
		return null;
	}

	public void Play(AudioSource audioSource, bool loop)
	{
		audioSource.loop = loop;
		audioSource.Play();
	}

	public void Play(string groupName, string soundName, bool loop = false)
	{
		AudioSource audioSource = FindAudioSource(groupName, soundName);
		if (null == audioSource)
			return;

		Play(audioSource, loop);
	}

	public void Stop(AudioSource audioSource)
	{
		audioSource.Stop();
	}

	public void Stop(string groupName, string soundName)
	{
		AudioSource audioSource = FindAudioSource(groupName, soundName);
		if (null == audioSource)
			return;

		Stop(audioSource);
	}

	public bool IsPlaying(string groupName, string soundName)
	{
		AudioSource audioSource = FindAudioSource(groupName, soundName);
		if (null == audioSource)
			return false;

		return audioSource.isPlaying;
	}

	public void Volume(float _fVol)
	{
		// Sets the global listener volume, which changes every source at once, not only the ones
		// this player loaded.
		AudioListener.volume = _fVol;
	}
}
