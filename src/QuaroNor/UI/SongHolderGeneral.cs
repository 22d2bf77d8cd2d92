/*
 * Base behaviour for a song row that turns an audio preview of its song on and off. For a new,
 * unplayed, encrypted song it also pulses the new badge in time with the song's notes. A preview
 * click either stops the running preview or loads the song and hands a PreviewData to
 * SongPreviewer. The previewer's progress and stop callbacks then drive the fill image, the disc
 * rotation and the flags here. When playback resumes, trackPlayingNotes reads the song's notes and
 * starts a coroutine that advances a shared note index each frame. A preview that stops with
 * endOfSong set restarts two seconds later if no other preview is current by then.
 */
using System.Collections.Generic;
using DG.Tweening;
using QuaroNor;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace QuaroNor.UI
{
    public abstract class SongHolderGeneral : MonoBehaviour
    {
        public GameObject previewProgress;
        public RotateOverTime discRotateOverTime;
        public GameObject iconNew;

        /// <summary>
        /// Set by the subclass before onSetSongData or any preview runs; every preview path reads
        /// it.
        /// </summary>
        internal SongData songData;

        /// <summary>
        /// Set only once the song has loaded, and cleared by a stop click or the previewer's stop
        /// callback; it decides whether a click stops or starts a preview.
        /// </summary>
        protected bool isPreviewing = false;
        /// <summary>
        /// Created on the first preview and reused afterwards, so its callbacks and
        /// playedNoteIndexes carry over between previews.
        /// </summary>
        protected PreviewData previewData = null;
        /// <summary>
        /// While true, progress updates leave the fill image untouched.
        /// </summary>
        protected bool isSeeking = false;

        /// <summary>
        /// Handle of the note-tracking coroutine, kept so either stop path can end it; null when
        /// none runs.
        /// </summary>
        private Coroutine trackCoroutine = null;

        public abstract void onClickButtonPlay();

        public void OnClickButtonPreview() 
        {
            Songbook songbook = FindObjectOfType<Songbook>();
            // Clicks are ignored while the songbook is animating, for example during the play
            // transition.
            if (songbook != null && songbook.isAnimating)
            {
                return;
            }

            if (isPreviewing)
            {
                isPreviewing = false;
                SongPreviewer.instance.stop();
                previewProgress.SetActive(false);
                discRotateOverTime.enabled = false;

                // Stopping the preview also stops the badge pulsing.
                if (trackCoroutine != null)
                {
                    StopCoroutine(trackCoroutine);
                    trackCoroutine = null;
                }
            }
            else
            {
                previewTheSong();
            }
        }

        public void previewTheSong(System.Action callback = null)
        {
            // A call made while a preview runs does nothing, and its callback is not run.
            if (!isPreviewing)
            {
                SongHelper.loadSong(songData, delegate
                {
                    RubyAnalytics.logEventCount("all_song_preview");
                    RubyAnalytics.logEventAction("song_preview", "song_title", songData.title);

                    isPreviewing = true;

                    // The progress and stop delegates bind to this holder once; later previews
                    // reuse the same PreviewData.
                    if (previewData == null)
                    {
                        previewData = SongPreviewer.createPreviewData(this.songData, delegate (float percent) {
                            onPreviewProgress(percent);
                        },
                        delegate (bool endOfSong) {
                            onPreviewStop(endOfSong);
                        });
                    }

                    // Reassigned each time, so every resume re-reads the song and may start badge
                    // tracking again.
                    previewData.onResume = trackPlayingNotes;

                    SongPreviewer.instance.play(previewData, callback);
                    this.discRotateOverTime.enabled = true;
                    previewProgress.SetActive(true);
                });
            }
        }

        private void trackPlayingNotes()
        {
            try
            {
                // Any failure reading the song file lands in the catch, which logs a load error
                // and shows the generic error dialog.
                SongModel.Song song = SongModel.Song.fromEncryptedFile(this, songData);
                // The length comes from the song file, not the audio clip, and is passed on plus
                // 1.
                SongPreviewer.instance.setDuration(song.duration + 1);

                // Badge tracking runs only for a new, not yet played, encrypted song whose row has
                // a badge object.
                if (songData.isNewSong && !SongHelper.isNewSongPlayed(songData) && songData.isEncrypted && iconNew != null)
                {
                    trackCoroutine = StartCoroutine(trackEncryptedSong(song));
                }
            }
            catch
            {
                RubyAnalytics.logEventLoadSongError(songData);
                DialogUtil.showDialogUnknownError();
            }
        }

        private System.Collections.IEnumerator trackEncryptedSong(SongModel.Song song)
        {
            // Only the first track's notes drive the badge.
            List<SongModel.Note> notes = song.tracks[0].notes;
            // Slot 0 holds the index of the last passed note. It starts at 0 and lives in
            // previewData, so a resumed preview continues from there.
            if (previewData.playedNoteIndexes == null)
            {
                previewData.playedNoteIndexes = new List<int>();
                previewData.playedNoteIndexes.Add(0);
            }

            while (true)
            {
                var elapsedTime = previewData.time;
                int nextIndex = previewData.playedNoteIndexes[0] + 1;

                // A note counts as passed 0.1 after its time, and at most one note advances per
                // frame. E.g. notes at 1.0, 1.5 and 2.5 with index 0: once time reaches 1.6, the
                // index becomes 1 and the badge pulses over the 1.0 gap to the next note.
                if (nextIndex < notes.Count && elapsedTime >= notes[nextIndex].time + 0.1f)
                {
                    previewData.playedNoteIndexes[0] = nextIndex;
                    // The last note has no following gap, so no pulse starts for it.
                    if (nextIndex < notes.Count - 1)
                    {
                        zoomIconNew(notes[nextIndex + 1].time - notes[nextIndex].time);
                    }
                }

                // The loop never ends by itself; only StopCoroutine through trackCoroutine ends
                // it.
                yield return null;
            }
        }

        private void zoomIconNew(float timeToNextNote)
        {
            // kill first tween
            DOTween.Kill(iconNew.transform);

            // Growing takes half the gap to the next note, capped at 0.3, and shrinking a quarter
            // of the gap, clamped to 0.1–0.5. A 1.0 gap gives 0.3 and 0.25; a 0.2 gap gives 0.1
            // and 0.1.
            float duration = Mathf.Min(0.3f, 0.5f * timeToNextNote);
            iconNew.transform.DOScale(1.1f, duration).SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    duration = Mathf.Clamp(0.25f * timeToNextNote, 0.1f, 0.5f);
                    iconNew.transform.DOScale(1, duration).SetEase(Ease.Linear);
                });
        }

        protected void onSetSongData()
        {
            // The badge is shown in place of the disc for a new song that has not been played.
            if (songData.isNewSong && !SongHelper.isNewSongPlayed(songData) && this.iconNew != null)
            {
                iconNew.SetActive(true);
                discRotateOverTime.gameObject.SetActive(false);
            }
        }

        private void onPreviewProgress(float percent)
        {
            // previewProgress must carry an Image; the percent goes into its fill unchanged.
            if (!isSeeking && previewProgress != null)
            {
                previewProgress.GetComponent<Image>().fillAmount = percent;
            }
        }

        private void onPreviewStop(bool endOfSong)
        {
            // With endOfSong true, a delayed replay is also scheduled.
            isPreviewing = false;

            if (discRotateOverTime != null && previewProgress != null)
            {
                discRotateOverTime.enabled = false;
                previewProgress.SetActive(false);
            }

            if (trackCoroutine != null)
            {
                StopCoroutine(trackCoroutine);
                trackCoroutine = null;
            }

            if (endOfSong)
            {
                StartCoroutine(restartPreview());
            }
        }

        private System.Collections.IEnumerator restartPreview()
        {
            // Replays only if the previewer has no current preview after two seconds.
            // OnClickButtonPreview then starts one because isPreviewing was cleared, unless the
            // songbook is animating.
            yield return new WaitForSeconds(2);

            if (SongPreviewer.instance.previewData == null)
            {
                OnClickButtonPreview();
            }
        }
    }
}
