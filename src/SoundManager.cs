/*
 * Plays music and sound effects from Resources through one persistent object created on first
 * access. Music uses the object's own AudioSource, which ignores the listener volume. One-shot
 * sounds go through a child AudioSource governed by AudioListener.volume, so the two volumes stay
 * independent. Enabled flags and volumes persist in PlayerPrefs, and a disabled channel reads as
 * volume zero.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    private static SoundManager _Instance = null;

    public static SoundManager Instance
    {
        get
        {
            if (_Instance == null)
            {
                GameObject go = new GameObject("SoundManager");
                DontDestroyOnLoad(go);

                // The music source is added before the SoundManager component because Awake runs
                // inside AddComponent and already uses it.
                go.AddComponent<AudioSource>();
                _Instance = go.AddComponent<SoundManager>();

                GameObject soundSource = new GameObject("SoundSource");
                soundSource.transform.parent = go.transform;
                _Instance._SoundSource = soundSource.AddComponent<AudioSource>();
            }
            return _Instance;
        }        
    }

    private AudioSource _SoundSource;
    private string _CurrentClip = string.Empty;
    private bool _SoundEnabled = true;
    private bool _MusicEnabled = true;
    private float _SoundVolume = 1f;
    private float _MusicVolume = 1f;

    public bool SoundEnabled
    {
        get
        {
            return _SoundEnabled;
        }
        set
        {
            _SoundEnabled = value;
            // Reapplies the effective volume, which is zero while sound is disabled.
            AudioListener.volume = SoundVolume;
            PlayerPrefs.SetInt("SoundEnabled", _SoundEnabled ? 1 : 0);
        }
    }

    public bool MusicEnabled
    {
        get
        {
            return _MusicEnabled;
        }
        set
        {
            _MusicEnabled = value;
            audio.volume = MusicVolume;
            PlayerPrefs.SetInt("MusicEnabled", _MusicEnabled ? 1 : 0);
        }
    }

    public float SoundVolume
	{
		get
		{
            return _SoundEnabled ? _SoundVolume : 0;
		}
		set
		{
            _SoundVolume = value;
            AudioListener.volume = SoundVolume;
            PlayerPrefs.SetFloat("SoundVolume", _SoundVolume);
		}
	}
	
	public float MusicVolume
	{
		get
		{
            return _MusicEnabled ? _MusicVolume : 0;
        }
		set
		{
            _MusicVolume = value;
            audio.volume = MusicVolume;
            PlayerPrefs.SetFloat("MusicVolume", _MusicVolume);
		}
	}

    void Awake()
    {
        audio.ignoreListenerVolume = true;
        _SoundEnabled = PlayerPrefs.GetInt("SoundEnabled", 1) != 0;
        _MusicEnabled = PlayerPrefs.GetInt("MusicEnabled", 1) != 0;
        _SoundVolume = PlayerPrefs.GetFloat("SoundVolume", 1f);
        // Music starts at 0.1 until the player saves another value.
        _MusicVolume = PlayerPrefs.GetFloat("MusicVolume", .1f);
        // Going through the setters applies the loaded volumes to the audio output and writes them
        // back to PlayerPrefs.
        SoundVolume = _SoundVolume;
        MusicVolume = _MusicVolume;
    }

    public void StopAllMusic()
    {
        _CurrentClip = string.Empty;
        audio.clip = null;
        audio.Stop();
    }

    public AudioClip PlayMusic(string musicName, bool loop)
    {
        // Asking for the track that is already playing leaves it running and returns its clip.
        if (_CurrentClip != musicName)
        {
            AudioClip clip = (AudioClip)Resources.Load(musicName);
            if (clip != null)
            {
                _CurrentClip = musicName;
                audio.Stop();
                audio.loop = loop;
                audio.clip = clip;
                audio.Play();
                return clip;
            }
            else
            {
                // A missing resource stops the music and clears the current name, so the next
                // request tries to load again.
                _CurrentClip = string.Empty;
                audio.clip = null;
                audio.Stop();
                return null;
            }
        }
        return audio.clip;
    }

    public void PlaySound(string soundName)
    {
        // Missing sounds are skipped silently.
        AudioClip clip = (AudioClip)Resources.Load(soundName);
        if (clip != null)
        {
            _SoundSource.PlayOneShot(clip);
        }
    }
}
