using DG.Tweening;
using UnityEngine;

namespace QuaroNor.UI
{
    /// <summary>
    /// The mark in the middle of a platform ("ComboHolder"): it shows once the platform is in
    /// place and bursts when the ball lands on the beat.
    /// </summary>
    public class PerfectPoint : MonoBehaviour
    {
        public void activate()
        {
            gameObject.SetActive(true);
            transform.localScale = Vector3.zero;
            transform.DOScale(1, 0.2f);
        }

        public void onGetPerfect()
        {
            DOTween.Kill(transform);
            if (GameSystem.instance.perfectPointAnim)
            {
                transform.DOScale(2, 0.2f).OnComplete(() => gameObject.SetActive(false));
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
