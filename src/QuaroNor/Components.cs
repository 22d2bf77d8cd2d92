/*
 * Small UI behaviours: text that shrinks to fit, two rotators driven by frame time, a tap
 * forwarder, and a countdown ring that calls back once when it runs out.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuaroNor
{
    /// <summary>
    /// Makes a text smaller until it fits the width of its box.
    /// </summary>
    public class TextShrinkDirector : MonoBehaviour
    {
        public Text textObject;
        public int minFontSize = 10;
        private int maxFontSize;

        public void shrink()
        {
            // The first call records the designed size, and each call starts again from it, so a
            // shorter text can grow back.
            if (maxFontSize == 0)
            {
                maxFontSize = textObject.fontSize;
            }
            textObject.fontSize = maxFontSize;
            float width = textObject.rectTransform.rect.width;
            // Steps down one point at a time and stops at minFontSize even if the text is still
            // too wide; e.g. 40 down to 10 takes at most 30 steps.
            while (textObject.preferredWidth > width && textObject.fontSize > minFontSize)
            {
                textObject.fontSize--;
            }
        }
    }

    /// <summary>
    /// Spins around z while enabled (a playing disc).
    /// </summary>
    public class RotateOverTime : MonoBehaviour
    {
        /// <summary>
        /// At the default, a quarter turn each second whatever the frame rate, since the step is
        /// scaled by frame time.
        /// </summary>
        public float degreesPerSecond = -90f;

        void Update()
        {
            transform.Rotate(0, 0, degreesPerSecond * Time.deltaTime);
        }
    }

    /// <summary>
    /// Turns by rotateVector degrees a second.
    /// </summary>
    public class AutoRotate : MonoBehaviour
    {
        public Vector3 rotateVector;

        void Update()
        {
            transform.Rotate(rotateVector * Time.deltaTime);
        }
    }

    /// <summary>
    /// Hands a tap on this object to onClick.
    /// </summary>
    public class TouchListener : MonoBehaviour, IPointerClickHandler
    {
        public Action<PointerEventData> onClick;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (onClick != null)
            {
                onClick(eventData);
            }
        }
    }

    /// <summary>
    /// A ring that empties over maxLevel seconds, showing the seconds left, then calls back.
    /// </summary>
    public class CircleProgressBarSmooth : MonoBehaviour
    {
        public Image fill;
        public Text label;
        private int maxLevel;
        private float remaining;
        private bool running;
        private Action onFinished;

        /// <summary>
        /// Fills the ring and label without starting the count.
        /// </summary>
        public void setMaxLevel(int seconds)
        {
            maxLevel = seconds;
            remaining = seconds;
            show();
        }

        public void startCountDown(Action onFinished)
        {
            this.onFinished = onFinished;
            remaining = maxLevel;
            running = true;
            show();
        }

        public void stopCountDown()
        {
            running = false;
            // Dropping the callback means resumeCountDown cannot restart a stopped count.
            onFinished = null;
        }

        public void pauseCountDown()
        {
            running = false;
        }

        public void resumeCountDown()
        {
            // Resumes only with time left and a callback waiting, so it does nothing after stop or
            // after the end.
            running = remaining > 0 && onFinished != null;
        }

        void Update()
        {
            if (!running)
            {
                return;
            }
            remaining -= Time.deltaTime;
            if (remaining <= 0)
            {
                remaining = 0;
                running = false;
                show();
                // The callback is cleared before it runs, so it fires once and may start a new
                // count without that count's callback being wiped.
                Action finished = onFinished;
                onFinished = null;
                finished();
                return;
            }
            show();
        }

        private void show()
        {
            if (fill != null)
            {
                // A zero maxLevel shows an empty ring instead of dividing by zero; with maxLevel 5
                // and 2.3 seconds left the fill is 0.46 and the label reads 3.
                fill.fillAmount = maxLevel > 0 ? remaining / maxLevel : 0;
            }
            if (label != null)
            {
                label.text = Mathf.CeilToInt(remaining).ToString();
            }
        }
    }
}
