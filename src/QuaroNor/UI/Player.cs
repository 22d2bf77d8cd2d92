using System;
using DG.Tweening;
using UnityEngine;

namespace QuaroNor.UI
{
    /// <summary>
    /// The ball. GameManager moves it along the platforms in song time; a touch makes it jump to
    /// the left or right lane. Its first child holds the ball's skin (the current ball, or the ball
    /// on trial) as its first child, which dips when it lands.
    /// </summary>
    public class Player : MonoBehaviour
    {
        private const float JUMP_TIME = 0.2f;

        public Transform ball;
        /// <summary>
        /// Where the ball shows on the HUD (the camera follows it); seeds fly from there.
        /// </summary>
        public Vector3 relativeBallPosition;
        public Action<int> onJump;

        private float additionalSpeedOnJump;

        void Start()
        {
            BallData ballData = BallHelper.getBallById(GameManager.testBall ? GameManager.testBallID : BallHelper.getCurrentBallId());
            if (ballData != null)
            {
                Instantiate(Resources.Load<GameObject>("balls/" + ballData.prefabName), ball, false).transform.SetAsFirstSibling();
            }
            changeBallSize(1 + GameManagerSetting.ballSize / 100f);
            setAdditionalSpeedOnJump(GameManagerSetting.speedOnJump);
        }

        /// <summary>
        /// Percent by which a jump to the other lane is quicker.
        /// </summary>
        public void setAdditionalSpeedOnJump(float percent)
        {
            additionalSpeedOnJump = percent;
        }

        public void changeBallSize(float scale)
        {
            ball.localScale = Vector3.one * scale;
        }

        /// <summary>
        /// After the result screen: back to the start of the song (restart), or on to where the
        /// round may go on from (the last checkpoint; in endless mode the start of the lap).
        /// </summary>
        public void RestartPlayerFromContinue(bool restart)
        {
            FindObjectOfType<GameManager>().rewind(restart);
        }

        internal void jump(int direction, float x)
        {
            transform.DOLocalMoveX(x, JUMP_TIME / (1 + additionalSpeedOnJump / 100f));
            if (onJump != null)
            {
                onJump(direction);
            }
        }

        internal void fall()
        {
            transform.DOLocalMoveY(-10, 1).SetEase(Ease.InQuad);
        }

        internal void placeAt(Vector3 position)
        {
            DOTween.Kill(transform);
            transform.localPosition = position;
        }

        internal void moveTo(float z, float y)
        {
            transform.localPosition = new Vector3(transform.localPosition.x, y, z);
        }

        internal float radius()
        {
            return ball.localScale.y / 2;
        }
    }
}
