/*
 * Writes the user's star count into a child Text, then forces layout rebuilds so the container
 * resizes in the same frame. It refreshes whenever enabled, and all active instances can be
 * refreshed together.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuaroNor.UI {
    public class StarUIDirector : MonoBehaviour
    {
        public void updateUI() {
            try {
                GetComponentInChildren<Text>().text = User.main.stars.ToString();
                // Rebuilds at once so the rect fits the new text width before drawing.
                LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
                if(GetComponentInParent<HorizontalLayoutGroup>() != null) {
                    // The layout group's own rect, so its other children move too.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponentInParent<HorizontalLayoutGroup>().GetComponent<RectTransform>());
                }
            } catch (System.Exception e) { Debug.LogException(e); }
        }

        void OnEnable() {
            updateUI();
        }

        /// <summary>
        /// Inactive objects are skipped here; OnEnable refreshes them later.
        /// </summary>
        internal static void updateAllObjects() {
            foreach(var starUIDirector in FindObjectsOfType<StarUIDirector>()) {
                starUIDirector.updateUI();
            }
        }
    }
}
