using System;
using UnityEngine;

/// <summary>
/// A player for the song of a round or a preview.
/// </summary>
public interface SoundManagerImpl
{
    void init();
    void loadSong(MonoBehaviour behaviour, SongData songData, bool playOnLoaded, float position, Action callback);
    void pause();
    void play();
    bool isPlaying();
    void unPause();
    void seekTo(float time);
    void stop();
    void unloadSong();
    void setMusicSpeed(float percent);
    float currentTime();
}
