/*
 * Dialog in the additively loaded first-login reward scene. Claiming starts closing the dialog
 * after 0.1 s, adds 10 diamonds and logs them as "login" income. If a DiamondUIDirector exists,
 * the diamond icon flies to that UI's Icon, the UI refreshes, and the holder object is destroyed.
 * removeSelf unloads the scene by the same path LoginHelper uses to load it.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuaroNor.UI
{
    public class LoginRewardScene : Dialog
    {
        public Transform diamondIcon;
        public Transform root;
        public AudioClip gemsAudio;
        public AudioClip claimAudio;

        public void onClaimReward()
        {
            StartCoroutine(fadeOut());

            Diamond.updateUserDiamond(10);
            Diamond.logEventCurrencyIncome("login", 10L);
            SoundManager.instance.playClip(claimAudio);
            var diamondUI = FindObjectOfType<DiamondUIDirector>();
            // Without a DiamondUIDirector, the diamonds are still credited, but no animation runs.
            if(diamondUI == null)
            {
                return;
            }
            var parent = GameObject.Find("DiamondHolder");
            // Turns on raycasting for the TouchBlock image, so it receives UI touches while the
            // icon is in flight.
            parent.transform.Find("TouchBlock").GetComponent<Image>().raycastTarget = true;
            // The holder survives the reward scene's unload, and the icon is moved into it, so the
            // animation outlives closeDialog.
            DontDestroyOnLoad(parent);
            diamondIcon.SetParent(parent.transform);
            const float animTime = 0.4f;
            diamondIcon.DOLocalMove(Vector3.zero, animTime, false);
            // Timeline: 0.4 s to center and grow to 2x, a 0.5 s pause, 0.4 s to fly while
            // shrinking to 0.7, then a 0.2 s fade before the holder is destroyed, about 1.5 s in
            // all.
            diamondIcon.DOScale(2, animTime).OnComplete(delegate ()
            {
                var targetPos = diamondUI.transform.Find("Icon").position;
                // The target's world position is converted into the holder's local space, because
                // DOLocalMoveX/Y take local coordinates.
                var pos = parent.transform.InverseTransformPoint(targetPos);
                const float delayTime = .5f;
                diamondIcon.DOScale(0.7f, animTime).SetEase(Ease.InExpo).SetDelay(delayTime);
                diamondIcon.DOLocalMoveX(pos.x, animTime, false).SetDelay(delayTime).SetEase(Ease.Linear);
                diamondIcon.DOLocalMoveY(pos.y, animTime, false).SetDelay(delayTime).OnComplete(delegate ()
                {
                    diamondIcon.GetComponent<Image>().DOFade(0, .2f).OnComplete(delegate ()
                    {
                        Destroy(parent);
                    });
                    diamondUI.updateUI();
                    SoundManager.instance.playClip(gemsAudio);
                });
            });
        }

        private IEnumerator fadeOut()
        {
            yield return new WaitForSeconds(0.1f);
            closeDialog();
        }

        protected override void removeSelf()
        {
            SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/FirstLoginReward");
        }
    }
}
