using UnityEngine;
using UnityEngine.UI;

namespace QuaroNor.UI {
    public class StarUIDirector : MonoBehaviour
    {
        public void updateUI() {
            try {
                GetComponentInChildren<Text>().text = User.main.stars.ToString();
                // Rebuilding now makes the resized count show this frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
                if(GetComponentInParent<HorizontalLayoutGroup>() != null) {
                    // GetComponentInParent also searches this object, so this may return its own
                    // RectTransform rather than the layout group's.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponentInParent<RectTransform>());
                }
            } catch { }
        }

        void OnEnable() {
            updateUI();
        }

        internal static void updateAllObjects() {
            // FindObjectsOfType skips inactive displays; those refresh through OnEnable.
            foreach(var starUIDirector in FindObjectsOfType<StarUIDirector>()) {
                starUIDirector.updateUI();
            }
        }
    }
}
