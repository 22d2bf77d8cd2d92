/*
 * Plays songs through one AudioSource, created on demand under the calling behaviour. Encrypted
 * songs load from Resources if they are local songs, or else through a file URL on the device or
 * in the persistent data folder. Every other control does nothing until a clip has loaded. A
 * fade-out gives way to any later volume set or reset through a shared flag.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class UnityAudio : SoundManagerImpl
{
    /// <summary>
    /// Created lazily by checkAudioSource and kept across songs.
    /// </summary>
    AudioSource audioSource;
    
    /// <summary>
    /// Set once a clip is assigned and cleared by unloadSong; it gates every playback call.
    /// </summary>
    internal bool isLoaded = false;

    /// <summary>
    /// Cleared when a fade starts; a later setVolume or resetVolume sets it, which stops the fade
    /// from writing volume.
    /// </summary>
    private bool didResetVolume = false;

    public void init()
    {
    }

    private static void Log(object message)
    {
        QuaroNor.Utils.Log("UnityAudio", message);
    }

    public void loadSong(MonoBehaviour behaviour, SongData songData, bool playOnLoaded, float position, System.Action callback)
    {
        // Only encrypted songs load; for any other song nothing happens and the callback is not
        // called.
        if (songData.isEncrypted)
        {
            checkAudioSource(behaviour);
            string mp3Path = songData.mp3;
            
            // Device songs use their own path, prefixed with the file scheme.
            if (songData.fromDevice)
            {
                mp3Path = "file://" + mp3Path;
            }
            else
            {
                // Local songs load synchronously from Resources and call back right away.
                if (songData.isLocalSong())
                {
                    Log("loadLocalFile: " + mp3Path);
                    audioSource.clip = Resources.Load(mp3Path) as AudioClip;
                    isLoaded = true;
                    if (playOnLoaded)
                    {
                        seekTo(position);
                        play();
                    }

                    if (callback != null)
                    {
                        callback();
                    }
                    return;
                }

                mp3Path = System.IO.Path.Combine(Application.persistentDataPath, songData.mp3) + ".mp3";
                if (Application.platform == RuntimePlatform.WindowsEditor)
                {
                    mp3Path = "file:///" + mp3Path;
                }
                else
                {
                    mp3Path = "file://" + mp3Path;
                }
                Log("loadSong: downloaded: " + mp3Path);
            }

            loadLocalFile(behaviour, mp3Path, playOnLoaded, position, callback);
        }
    }

    private void loadLocalFile(MonoBehaviour behaviour, string filePath, bool playOnLoaded, float position, System.Action callback)
    {
        // Loading finishes asynchronously on the behaviour's coroutine; the callback runs after
        // any seek and play.
        behaviour.StartCoroutine(QuaroNor.Utils.loadFromPath(filePath, delegate(WWW www)
        {
            // The clip is requested as 2D, streamed, and decoded as MPEG.
            AudioClip audioClip = www.GetAudioClip(false, true, AudioType.MPEG);
            audioSource.clip = audioClip;
            isLoaded = true;
            if (playOnLoaded)
            {
                seekTo(position);
                play();
            }

            if (callback != null)
            {
                callback();
            }
        }));
    }

    private void checkAudioSource(MonoBehaviour behaviour)
    {
        if (audioSource == null)
        {
            // The source lives on a child of the first behaviour passed in, so it is destroyed
            // along with that behaviour's object.
            var go = new GameObject("UnityAudio");
            go.transform.SetParent(behaviour.transform);

            audioSource = go.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
        }
    }

    public void pause()
    {
        if (isLoaded)
        {
            audioSource.Pause();
        }
    }

    public void play()
    {
        if (isLoaded)
        {
            // Play sets full volume, which also ends any running fade.
            setVolume(1f);
            audioSource.Play();
        }
    }

    public bool isPlaying()
    {
        return isLoaded && audioSource.isPlaying;
    }

    public void unPause()
    {
        if (isLoaded)
        {
            audioSource.UnPause();
        }
    }

    public void seekTo(float time)
    {
        if (isLoaded)
        {
            audioSource.time = time;
        }
    }

    public void setVolume(float volume)
    {
        if (isLoaded)
        {
            audioSource.volume = volume;
            didResetVolume = true;
        }
    }

    public void stop()
    {
        // Unlike the other calls, stop also checks for a missing source.
        if (isLoaded && audioSource != null)
        {
            audioSource.Stop();
        }
    }

    public void unloadSong()
    {
        isLoaded = false;
        if (audioSource != null && audioSource.clip != null)
        {
            // Frees the clip's audio data before dropping the reference.
            audioSource.clip.UnloadAudioData();
            audioSource.clip = null;
        }
    }

    public void fadeOutMusic(int time)
    {
        if (isLoaded)
        {
            didResetVolume = false;

            // Tweens from the current volume to 0 over the given seconds; every step after
            // didResetVolume is set is dropped.
            DOVirtual.Float(audioSource.volume, 0, time, delegate (float value) {
                if (!didResetVolume) {
                    audioSource.volume = value;
                }
            });
        }
    }

    public void resetVolume()
    {
        if (isLoaded)
        {
            didResetVolume = true;
            audioSource.volume = 1f;
        }
    }

    public void setMusicSpeed(float percent)
    {
        if (isLoaded)
        {
            // Speed is applied as pitch, so 1 is normal and other values also shift the tone.
            audioSource.pitch = percent;
        }
    }

    public float currentTime()
    {
        if (isLoaded)
        {
            return audioSource.time;
        }
        // Returns 0 when nothing is loaded.
        return 0;
    }
}
