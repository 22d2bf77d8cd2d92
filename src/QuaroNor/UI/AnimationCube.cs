/*
 * Animates one platform cube and the effects around it. DoPosition flies the cube in along z and,
 * once it settles, activates a sibling ComboHolder. onJumpIn dips the player model and every
 * active sibling of the cube when the player lands. onJumpOut spawns a fading landing sprite, and
 * may notify the perfect point, but only when graphics settings allow. Impact points are computed
 * in this object's local space on the cube's top face, on the centre line. createTrail and
 * updateEffectPosition share trail, movementReference and shadowMoving: once a trail exists, it
 * follows the player until the player passes the cube's far end.
 */
using DG.Tweening;
using UnityEngine;

namespace QuaroNor.UI
{
    public class AnimationCube : MonoBehaviour
    {
        public Transform cube;
        public Transform headCube;
        /// <summary>
        /// Duration in seconds of the main fly-in tween.
        /// </summary>
        private float animTime = 0.8f;
        private Transform movementReference;
        private bool shadowMoving;
        private Transform trail;
        private Transform shadow;
        public GameObject landingPrefab;
        public GameObject shadowPrefab;
        private float platformHeight;

        internal GameObject completionPoint;
        public float posShowGuideLight;
        internal Transform perfectPoint;

        /// <summary>
        /// StopAllCoroutines stops only coroutines on this component; DOTween tweens are separate
        /// from coroutines.
        /// </summary>
        void OnEnable()
        {
            StopAllCoroutines();
        }

        void OnDisable()
        {
            StopAllCoroutines();
        }

        private void createTrail(Vector3 impactPoint, GameObject prefab)
        {
            // At most one trail is created; later calls do nothing while trail is set, and a null
            // prefab is ignored.
            if (trail != null || prefab == null)
                return;
            trail = GameObject.Instantiate(prefab, transform, false).transform;
            trail.localPosition = impactPoint;
            shadowMoving = true;
        }

        /// <summary>
        /// The aura is laid flat by the 90 degree x rotation. It grows from 0.01 to 0.75 while
        /// fading in over 0.2 s, then waits 0.5 s, fades out over 0.8 s and is destroyed. Its
        /// lifetime is therefore about 1.5 s. The prefab needs a SpriteRenderer.
        /// </summary>
        private void createJumpingAura(Vector3 impactPoint, GameObject prefab)
        {
            GameObject jumpingAura = GameObject.Instantiate(prefab);
            jumpingAura.transform.SetParent(transform);
            jumpingAura.transform.localPosition = impactPoint;
            jumpingAura.transform.localEulerAngles = new Vector3(90f, 0f, 0f);

            jumpingAura.GetComponent<SpriteRenderer>().DOFade(1f, 0.2f).OnComplete(() =>
            {
                jumpingAura.GetComponent<SpriteRenderer>().DOFade(0f, 0.8f).SetDelay(0.5f).OnComplete(() =>
                {
                    Destroy(jumpingAura);
                });
            });

            jumpingAura.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            jumpingAura.transform.DOScale(0.75f, 0.2f);
        }

        private Vector3 getImpactPoint(Transform player)
        {
            var scaleHeight = cube.localScale.y;
            // The top face sits at centre y plus half the height, lifted 0.01 so sprites draw
            // above it. Example: y 0 and scale y 1 give 0.51.
            var height = cube.localPosition.y + scaleHeight / 2 + 0.01f;
            Vector3 impactPoint = transform.InverseTransformPoint(player.position);
            impactPoint.x = 0;
            impactPoint.y = height;
            return impactPoint;
        }

        public void onJumpIn(Transform player)
        {
            movementReference = player;
            Vector3 impactPoint = getImpactPoint(player);

            // Completing any earlier dip before starting a new one returns the model to rest,
            // because a two-loop yoyo ends where it began. Later relative moves therefore start
            // from the same base.
            DOTween.Kill(911, true);
            // Reaches the model two levels down the player hierarchy and moves it 0.2 down and
            // back over 0.07 s each way.
            player.GetChild(0).GetChild(0).DOLocalMoveY(-0.2f, 0.07f).SetRelative().SetId(911).SetLoops(2, LoopType.Yoyo);
            // The cube and all its active siblings dip the same way. These tweens carry no id, so
            // the kill above does not touch them.
            for (int i = 0; i < cube.parent.childCount; i++)
            {
                Transform child = cube.parent.GetChild(i);
                if (child.gameObject.activeSelf)
                {
                    child.DOLocalMoveY(-0.2f, 0.07f).SetRelative().SetLoops(2, LoopType.Yoyo);
                }
            }
        }

        void onGetPerfect()
        {
            if (perfectPoint != null)
            {
                perfectPoint.GetComponent<PerfectPoint>().onGetPerfect();
            }
            else
            {
                Debug.LogError("No perfect point");
            }
        }

        internal void onJumpOut(Transform player, bool isPerfect)
        {
            // With effects off, the perfect notification is skipped as well as the aura.
            if(GameSystem.graphicLevel > 0 && GameSystem.instance.jumpEffect)
            {
                if (isPerfect)
                {
                    onGetPerfect();
                }
                Vector3 impactPoint = getImpactPoint(player);
                createJumpingAura(impactPoint, landingPrefab);
            }
        }

        private void updateEffectPosition()
        {
            if (shadowMoving && movementReference != null && trail != null)
            {
                // The trail takes the player's local x and z but keeps its own ground height. Once
                // z passes the cube's far end (z plus half its depth), the trail is clamped there
                // and stops following for good.
                Vector3 pos = transform.InverseTransformPoint(movementReference.position);
                float end = cube.localPosition.z + cube.localScale.z / 2;
                if (pos.z > end)
                {
                    pos.z = end;
                    shadowMoving = false;
                }
                pos.y = trail.localPosition.y;// get ground
                trail.localPosition = pos;
            }
        }

        public void DoPosition()
        {
            StopAllCoroutines();
            flyFoward();
        }

        void flyIn()
        {
            cube.gameObject.SetActive(true);
            // From() makes the cube start at five times its current x and y and ease back to them;
            // z is unchanged. Example: x 2 and y 1 start at 10 and 5.
            Vector3 startPosition = new Vector3(cube.localPosition.x * 5f, cube.localPosition.y * 5f, 0f);
            cube.DOLocalMoveX(startPosition.x, animTime).From().SetEase(Ease.OutExpo);
            cube.DOLocalMoveY(startPosition.y, animTime).From().SetEase(Ease.OutExpo).OnComplete(() =>
            {
                var comboHolder = cube.parent.Find("ComboHolder");
                if (comboHolder != null)
                    comboHolder.GetComponent<PerfectPoint>().activate();
            });
        }

        void flyFoward()
        {
            cube.gameObject.SetActive(true);
            float targetZ = cube.localPosition.z;
            // Example: with target z 10, the cube jumps to 110, eases to 9 over animTime, then
            // steps to 10 in 0.1 s.
            cube.localPosition += Vector3.forward * 100;

            cube.DOLocalMoveZ(targetZ - 1, animTime).SetEase(Ease.InQuad).OnComplete(() =>
            {
                cube.DOLocalMoveZ(targetZ, 0.1f).SetEase(Ease.InQuad).OnComplete(() =>
                {
                    // ComboHolder is looked up by name among the cube's siblings and activated
                    // only after the cube has settled.
                    var comboHolder = cube.parent.Find("ComboHolder");
                    if (comboHolder != null)
                        comboHolder.GetComponent<PerfectPoint>().activate();
                });
            });

            // The head cube makes the same approach only when it is active in the hierarchy, and
            // it triggers no activation.
            if (headCube != null && headCube.gameObject.activeInHierarchy)
            {
                // The head cube
                float headTargetZ = headCube.localPosition.z;
                headCube.localPosition += Vector3.forward * 100;

                headCube.DOLocalMoveZ(headTargetZ - 1, animTime).SetEase(Ease.InQuad).OnComplete(() =>
                {
                    headCube.DOLocalMoveZ(headTargetZ, 0.1f).SetEase(Ease.InQuad);
                });
            }
        }

        void pushDown(Transform tf, TweenCallback callback = null)
        {
            // Both moves are relative, 0.2 down and then 0.2 up over 0.07 s each, so the net
            // offset is zero before the callback runs.
            tf.DOLocalMoveY(-0.2f, 0.07f).SetRelative().SetEase(Ease.OutQuad).OnComplete(() =>
            {
                tf.DOLocalMoveY(0.2f, 0.07f).SetRelative().SetEase(Ease.InQuad).OnComplete(callback);
            });
        }
    }
}
