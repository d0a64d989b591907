/*
 * Plays audio clips grouped by Resources folder. `StartA` must run first, because `Load` uses the
 * builder it creates and `Play` uses the `AudioSource` it adds. `Load` caches every clip under
 * "Audio/<group>", and `Play` looks a clip up by group and name.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class NewAudioPlayer : Singleton<NewAudioPlayer>
{
    private GameObject _objAudioPanel;
    private AudioSource _audioSource;
    private Dictionary<string, AudioClip[]> _audioClips = new Dictionary<string, AudioClip[]>();
    private StringBuilder m_strBuilder;
    private string[] _audioListName;

    public void StartA()
    {
        _objAudioPanel = GameObject.Find("AudioPlayer");
        _audioSource = _objAudioPanel.AddComponent<AudioSource>();

        m_strBuilder = new StringBuilder();
    }

    public void Load(string groupName)
    {
        m_strBuilder.Length = 0;

        m_strBuilder.Append("Audio/");
        m_strBuilder.Append(groupName);

        AudioClip[] audioClips = Resources.LoadAll<AudioClip>(m_strBuilder.ToString());
        // Stores the array even when it is empty, and replaces any earlier load of the same group.
        _audioClips[groupName] = audioClips;

        if (audioClips.Length == 0)
            return; 

        for(int i = 0; i < audioClips.Length; i++)
        {
            Debug.Log(audioClips[i].name);
        }
    }

    public void Play(string groupName, string soundName, bool loop = false)
    {
        AudioClip clip = null;
        AudioClip[] audioClips;
        if (!_audioClips.TryGetValue(groupName, out audioClips))
            return;

        // Linear scan with no break, so if two clips share a name, the last one wins.
        for(int i = 0; i < audioClips.Length; i++)
        {
            if (soundName.Equals(audioClips[i].name))
                clip = audioClips[i];
        }


        // Looping replaces the source's current clip and restarts it; one-shots play on top of
        // whatever is playing. An unknown group or name plays nothing.
        if (clip != null && loop)
        {
            _audioSource.clip = clip;
            _audioSource.loop = true;
            _audioSource.Play();
        }
        else if (clip != null)
        {
            _audioSource.PlayOneShot(clip);
        }
    }
}
