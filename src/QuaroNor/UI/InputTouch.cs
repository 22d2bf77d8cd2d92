using System;
using UnityEngine;

namespace QuaroNor.UI
{
    /// <summary>
    /// Turns the player's taps into touches: a tap on the left half of the screen is a left touch,
    /// on the right half a right touch.
    /// </summary>
    public class InputTouch : MonoBehaviour
    {
        public static event Action OnTouchLeft;
        public static event Action OnTouchRight;

        void Update()
        {
            if (!Input.GetMouseButtonDown(0))
            {
                return;
            }
            if (Input.mousePosition.x < Screen.width / 2f)
            {
                if (OnTouchLeft != null)
                {
                    OnTouchLeft();
                }
            }
            else if (OnTouchRight != null)
            {
                OnTouchRight();
            }
        }
    }
}
