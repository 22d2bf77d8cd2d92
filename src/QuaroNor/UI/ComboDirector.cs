using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace QuaroNor.UI
{
    /// <summary>
    /// Greets a combo on the HUD: the greeting fades in, stays a moment and fades out.
    /// </summary>
    public class ComboDirector : MonoBehaviour
    {
        public Text comboGreeting;

        public void fadeInComboGreeting(string greeting)
        {
            DOTween.Kill(comboGreeting);
            comboGreeting.text = greeting;
            comboGreeting.gameObject.SetActive(true);
            comboGreeting.DOFade(1, 0.2f).OnComplete(() => comboGreeting.DOFade(0, 0.3f).SetDelay(0.6f));
        }
    }
}
