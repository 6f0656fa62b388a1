/*
 * Keeps one lazily made audio object per sound name, each kept across scenes, with one shared
 * volume applied to every sound already made and to each new one.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A named sound: GetSound makes it on first use (clip from Resources/sounds/&lt;name&gt;), kept across scenes.
/// The static volume applies to every sound.
/// </summary>
public class NTSound : MonoBehaviour
{
    public AudioSource audioSource;

    /// <summary>
    /// Keyed by sound name; an entry can hold a destroyed object, which reads as null here.
    /// </summary>
    static Dictionary<string, NTSound> sounds = new Dictionary<string, NTSound>();
    static float _volume = 1f;

    public static float volume
    {
        get { return _volume; }
        set
        {
            _volume = value;
            foreach (NTSound s in sounds.Values)
            {
                // Destroyed entries are skipped, so changing the volume never touches a missing
                // source.
                if (s != null) s.audioSource.volume = value;
            }
        }
    }

    public static NTSound GetSound(string soundName)
    {
        NTSound sound;
        // A name with no entry, or one whose object was destroyed, gets a new object that replaces
        // the old entry.
        if (!sounds.TryGetValue(soundName, out sound) || sound == null)
        {
            GameObject go = new GameObject(soundName);
            DontDestroyOnLoad(go);
            sound = go.AddComponent<NTSound>();
            sound.audioSource = go.AddComponent<AudioSource>();
            sound.audioSource.clip = Resources.Load<AudioClip>("sounds/" + soundName);
            sound.audioSource.volume = _volume;
            sounds[soundName] = sound;
        }
        return sound;
    }

    public static void PlayOneShot(string soundName)
    {
        GetSound(soundName).PlayOneShot();
    }

    public static void StopAll()
    {
        foreach (NTSound s in sounds.Values)
        {
            if (s != null) s.Stop();
        }
    }

    public void Play()
    {
        audioSource.Play();
    }

    public void PlayOneShot()
    {
        // Plays the clip as a one-shot, so repeated plays overlap instead of restarting it.
        audioSource.PlayOneShot(audioSource.clip);
    }

    public void Stop()
    {
        audioSource.Stop();
    }
}
