/*
 * A dialog listing newly unlocked songs, with one holder per song in a list. It previews the first
 * song after half a second if that song is local. Its background grows with the number of rows, up
 * to a cap. Closing stops previews, then runs either the caller's completion followed by clearing
 * the popup queue, or else the dismiss action.
 */
using DG.Tweening;
using Lean.Localization;
using QuaroNor;
using QuaroNor.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuaroNor.UI
{
    public class UnlockedSongScene : Dialog
    {
        public Transform listview;
        public GameObject prefabSongHolder;

        public Text title;

        internal Action onDismiss;

        private float dialogHeight = 0f;
        /// <summary>
        /// Upper bound for the background height computed in setSongData.
        /// </summary>
        private float maxDialogHeight = 1200f;

        protected override void Start()
        {
            base.Start();
            GameSystem.currentScene = "PopupUnlockedSong";
        }

        public void changeTitle()
        {
            title.text = LeanLocalization.GetTranslationText("new_songs", "New songs available!");
        }

        public void setSongData(List<SongData> listSong)
        {
            for (var i = 0; i < listSong.Count; i++)
            {
                // Rows go under the list's first child, in list order.
                GameObject objSongHolder = Instantiate(prefabSongHolder, listview.GetChild(0));
                objSongHolder.SetActive(true);
                var holder = objSongHolder.GetComponent<SongHolder>();
                holder.setSongData(listSong[i]);

                // Rows that are locked or flagged isUnlocked30Mins subscribe to the songbook's
                // countdown event.
                if (!holder.isUnlocked || holder.isUnlocked30Mins)
                {
                    FindObjectOfType<Songbook>().onCountdown += holder.onCountdown;
                }

                if (i == 0 && listSong[i].isLocalSong())
                {
                    // Tagged with this dialog as its id, so closeDialog can cancel it if the
                    // dialog closes within the half second.
                    DOVirtual.DelayedCall(0.5f, holder.OnClickButtonPreview, true).SetId(this);
                }

                // The last row hides its divider child, if it has one.
                if (i == listSong.Count - 1)
                {
                    Transform devider = objSongHolder.transform.Find("devider");
                    if (devider != null)
                    {
                        devider.gameObject.SetActive(false);
                    }
                }
            }

            // The first child's height accounts for one row, and each extra row adds one prefab
            // height. E.g. base 600 and rows of 200 with 5 songs give 1400, which is clamped to
            // 1200.
            dialogHeight = transform.GetChild(0).GetComponent<RectTransform>().sizeDelta.y;
            dialogHeight += (listSong.Count - 1) * prefabSongHolder.GetComponent<RectTransform>().sizeDelta.y;
            setBackgroundHeight(Mathf.Min(dialogHeight, maxDialogHeight));
        }

        public override void closeDialog(System.Action onComplete)
        {
            // Any preview, also the one still due, is stopped before the close animation starts.
            DOTween.Kill(this);
            SongPreviewer.instance.stop();

            base.closeDialog(delegate
            {
                // Only a caller-supplied completion clears the popup queue; onDismiss runs only
                // when no completion is given.
                if (onComplete != null)
                {
                    onComplete();
                    PopupQueue.clear();
                }
                else if (onDismiss != null)
                {
                    onDismiss();
                }
            });
        }

        protected override void removeSelf()
        {
            // Hands the scene marker back to the songbook and unloads this popup's scene.
            GameSystem.currentScene = "Songbook";
            SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/NewSongUnlocked");
        }
    }
}
