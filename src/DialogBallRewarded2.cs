/*
 * Dialog announcing a won ball: it shows the preview sprite loaded from Resources by the ball's
 * iconName, plus the ball's name, and unloads its own additive scene when closed.
 */
using QuaroNor;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DialogBallRewarded2 : Dialog
{

    public Image ballImage;

    public Text ballName;

    public void setData(BallData ballData)
    {
        ballImage.sprite = Resources.Load<Sprite>("balls/preview/" + ballData.iconName);
        ballName.text = ballData.ballName;
    }

    protected override void removeSelf()
    {
        SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/DialogBallRewarded2");
    }

}
