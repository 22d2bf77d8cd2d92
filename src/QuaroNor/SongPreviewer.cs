using Evvezo.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuaroNor
{
    /// <summary>
    /// One song row's preview: where it has got to (time), the notes it has passed and what to call
    /// on progress, stop and resume. A row keeps it, so a later preview goes on from there.
    /// </summary>
    public class PreviewData
    {
        internal SongData songData;
        internal Action<float> onProgress;
        internal Action<bool> onStop;
        public Action onResume;
        public List<int> playedNoteIndexes { get; set; }
        public float time;

        private List<SongModel.Note> notes;
        private Action<float> onNote;

        /// <summary>
        /// From now on calls onNote with the gap to the next note each time the preview passes a
        /// note. Slot 0 of playedNoteIndexes holds the last note passed, as the rows keep it.
        /// </summary>
        public void trackPlayingNotes(Action<float> onNote)
        {
            notes = SongModel.Song.fromEncryptedFile(SongPreviewer.instance, songData).tracks[0].notes;
            this.onNote = onNote;
            if (playedNoteIndexes == null)
            {
                playedNoteIndexes = new List<int> { 0 };
            }
        }

        internal void update(float newTime)
        {
            time = newTime;
            if (notes == null)
            {
                return;
            }
            int next = playedNoteIndexes[0] + 1;
            if (next < notes.Count - 1 && time >= notes[next].time)
            {
                playedNoteIndexes[0] = next;
                onNote(notes[next + 1].time - notes[next].time);
            }
        }

        public void reset()
        {
            time = 0;
            playedNoteIndexes = null;
        }
    }

    /// <summary>
    /// Plays the preview of one song at a time through SoundManager's player. Created on first use
    /// and kept across scenes; previewData is null while nothing previews.
    /// </summary>
    public class SongPreviewer : MonoBehaviour
    {
        public PreviewData previewData;
        private float duration;

        private static void Log(object message)
        {
            Utils.Log("SongPreviewer", message);
        }

        public static SongPreviewer instance
        {
            get { return SingletonMono<SongPreviewer>.Instance; }
        }

        public static PreviewData createPreviewData(SongData songData, Action<float> onProgress, Action<bool> onStop)
        {
            return new PreviewData { songData = songData, onProgress = onProgress, onStop = onStop };
        }

        /// <summary>
        /// Plays from the preview's time; another preview that was playing stops and is told so.
        /// Once the song plays, onResume and then callback run.
        /// </summary>
        public void play(PreviewData data, Action callback)
        {
            if (previewData != null && previewData != data)
            {
                stopAndDispatchStopEvent();
            }
            previewData = data;
            duration = 0;
            Log("play: " + data.songData.title + " at " + data.time);
            SoundManager.instance.soundImpl.loadSong(this, data.songData, true, data.time, delegate
            {
                if (data.onResume != null)
                {
                    data.onResume();
                }
                if (callback != null)
                {
                    callback();
                }
            });
        }

        /// <summary>
        /// The preview ends when it reaches this time (none until set).
        /// </summary>
        public void setDuration(float duration)
        {
            this.duration = duration;
        }

        public void pause()
        {
            if (previewData != null)
            {
                SoundManager.instance.soundImpl.pause();
            }
        }

        public void resume()
        {
            if (previewData != null && !SoundManager.instance.soundImpl.isPlaying())
            {
                SoundManager.instance.soundImpl.unPause();
                if (previewData.onResume != null)
                {
                    previewData.onResume();
                }
            }
        }

        /// <summary>
        /// Stops without telling the preview's owner; its time stays for the next play.
        /// </summary>
        public void stop()
        {
            if (previewData != null)
            {
                SoundManager.instance.soundImpl.stop();
                previewData = null;
            }
        }

        public void stopAndDispatchStopEvent()
        {
            PreviewData data = previewData;
            stop();
            if (data != null && data.onStop != null)
            {
                data.onStop(false);
            }
        }

        void Update()
        {
            if (previewData == null || !SoundManager.instance.soundImpl.isPlaying())
            {
                return;
            }
            PreviewData data = previewData;
            data.update(SoundManager.instance.soundImpl.currentTime());
            if (duration > 0 && previewData == data)
            {
                if (data.onProgress != null)
                {
                    data.onProgress(Mathf.Clamp01(data.time / duration));
                }
                if (data.time >= duration)
                {
                    Log("end of " + data.songData.title);
                    stop();
                    data.reset();
                    if (data.onStop != null)
                    {
                        data.onStop(true);
                    }
                }
            }
        }
    }
}
