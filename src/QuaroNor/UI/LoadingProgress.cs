/*
 * Shows a song's download progress as a title, a fill bar and a whole-number percent, and closes
 * by unloading its additive scene.
 */
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuaroNor.UI
{
    /// <summary>
    /// The download progress of a song's files, in the additive scene LoadingSong.
    /// </summary>
    public class LoadingProgress : Dialog
    {
        public Text songTitle;
        public Text percentText;
        public Image progressBar;

        public void setSongTitle(string title)
        {
            songTitle.text = title;
        }

        public void setProgress(float progress)
        {
            progressBar.fillAmount = progress;
            // Progress runs from 0 to 1, and the cast drops the fraction, so 0.999 shows "99%" and
            // only 1 shows "100%".
            percentText.text = (int)(progress * 100) + "%";
        }

        protected override void removeSelf()
        {
            SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/LoadingSong");
        }
    }
}
