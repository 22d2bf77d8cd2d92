using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuaroNor.UI
{
    /// <summary>
    /// Tells the player which song a reward unlocked; loaded as its own additive scene.
    /// </summary>
    public class DialogSongRewarded : Dialog
    {
        public Text songTitle;

        public void setData(SongData songData)
        {
            songTitle.text = songData.title;
        }

        protected override void removeSelf()
        {
            SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogSongRewarded");
        }
    }
}
