/*
 * Moves its object forward every frame while a game runs, unless it is locked. GameManager's start
 * and end events toggle isStarted, and the subscriptions live only between OnEnable and OnDisable.
 * onContinue restarts movement without an event, and lockMoving pauses it independently.
 */
using UnityEngine;
namespace QuaroNor.UI
{
    public class MoveForward : MonoBehaviour
    {
        public bool isStarted;
        private bool locked;

        private void OnEnable()
        {
            GameManager.OnGameStarted += OnGameStarted;
            GameManager.OnGameEnded += OnGameEnded;
        }

        private void OnDisable()
        {
            GameManager.OnGameStarted -= OnGameStarted;
            GameManager.OnGameEnded -= OnGameEnded;
        }

        internal void OnGameStarted()
        {
            Debug.Log("OnGameStarted");
            isStarted = true;
        }

        public void onContinue()
        {
            Debug.Log("onContinue");
            isStarted = true;
        }

        void OnGameEnded()
        {
            isStarted = false;
        }

        public void lockMoving(bool isLocked)
        {
            this.locked = isLocked;
        }

        void Update()
        {
            if (isStarted && !locked)
            {
                // Uses unscaled time, so a Time.timeScale of 0 does not stop it; with gameSpeed 5,
                // the object moves 5 units per real second along its local forward.
                transform.Translate(Vector3.forward * GameManager.gameSpeed * Time.unscaledDeltaTime);
            }
        }
    }
}
