/*
 * One spinner slot: it shows its prize, fades a glow on or off, and plays a tick sound when lit.
 * DialogSpinner fills it through setData and drives setGlow and setGlowless as the light passes.
 */
using DG.Tweening;
using QuaroNor;
using UnityEngine;
using UnityEngine.UI;

public class SpinnerItem : MonoBehaviour
{
    public const string TYPE_BALL = "ball";
    public const string TYPE_DIAMOND = "diamond";

	public Image imageGlow;
	public Text title;
	public Text value;
    public GameObject itemBall;

	internal SpinnerItemData data;

	void Start () {
        // Hides the glow through alpha before activating it, so the fades control its visibility.
        imageGlow.color = imageGlow.color.setAlpha(0);
        imageGlow.gameObject.SetActive(true);
	}

	internal void setGlow(float time = 0) {
        // Completes any running tween on the image first, so a fade-out still in progress cannot
        // fight this fade-in; a time of 0 applies it at once.
        DOTween.Kill(imageGlow, true);
        imageGlow.DOFade(1, time).SetEase(Ease.Linear);
	}

	public void setGlowless(float time = 0) {
		DOTween.Kill(imageGlow, true);
        imageGlow.DOFade(0, time).SetEase(Ease.Linear);
	}

    internal void setData(SpinnerItemData data) {
        this.data = data;
        // Hidden by default and shown only for ball prizes.
        itemBall.SetActive(false);
        if (data.type.Equals(TYPE_BALL)) {
            BallData ballData = (BallData) data.value;
            itemBall.SetActive(true);
            title.text = ballData.ballName;
            itemBall.GetComponent<Image>().sprite = Resources.Load<Sprite>("balls/preview/" + ballData.iconName);
        } else if (data.type.Equals(TYPE_DIAMOND)) {
            
        }
    }

    internal void playSound() {
        // Needs an AudioSource on the same object.
        GetComponent<AudioSource>().Play();
    }
}
