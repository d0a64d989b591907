using System.Text;
using UnityEngine;

public class NewAudioPlayer : Singleton<NewAudioPlayer>
{
    private GameObject _objAudioPanel;
    private AudioSource _audioSource;
    private AudioClip[] _audioClips;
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

        _audioClips = Resources.LoadAll<AudioClip>(m_strBuilder.ToString());

        if (_audioClips.Length == 0)
            return; 

        for(int i = 0; i < _audioClips.Length; i++)
        {
            Debug.Log(_audioClips[i].name);
        }
    }

    public void Play(string groupName, string soundName, bool loop = false)
    {
        AudioClip clip = null;
        for(int i = 0; i < _audioClips.Length; i++)
        {
            if (soundName.Equals(_audioClips[i].name))
                clip = _audioClips[i];
        }


        if (clip != null)
        {
            _audioSource.PlayOneShot(clip);
        }
    }
}
