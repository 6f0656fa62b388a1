/*
 * Plays looping background music from a single audio source that is created on first use and
 * survives scene loads.
 */
using UnityEngine;

/// <summary>
/// The background music, one source kept across scenes.
/// </summary>
public class NTMusic : MonoBehaviour
{
    public AudioSource audioSource;

    static NTMusic _instance;
    /// <summary>
    /// Kept static so a volume set before the source exists is applied when it is created.
    /// </summary>
    static float _volume = 1f;

    public static NTMusic instance
    {
        get
        {
            // Any first access makes the object, including a write to volume, because its setter
            // goes through this getter.
            if (_instance == null)
            {
                GameObject go = new GameObject("Music");
                // Stops scene loads from destroying the source, so the music continues across
                // scenes.
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<NTMusic>();
                _instance.audioSource = go.AddComponent<AudioSource>();
                _instance.audioSource.clip = Resources.Load<AudioClip>("sounds/music");
                _instance.audioSource.loop = true;
                _instance.audioSource.volume = _volume;
            }
            return _instance;
        }
    }

    public static float volume
    {
        get { return _volume; }
        set
        {
            _volume = value;
            instance.audioSource.volume = value;
        }
    }

    public void Play()
    {
        audioSource.Play();
    }

    public void Stop()
    {
        audioSource.Stop();
    }
}
