using UnityEngine;
using UnityEngine.UI;

namespace QuaroNor.UI
{
    /// <summary>
    /// Shows the player's diamonds: an "Icon" child and a Text with the count.
    /// </summary>
    public class DiamondUIDirector : MonoBehaviour
    {
        void OnEnable()
        {
            updateUI();
        }

        public void updateUI()
        {
            Text count = GetComponentInChildren<Text>();
            if (count != null)
            {
                count.text = User.main.diamonds.ToString();
            }
        }

        public static void updateAllObjects()
        {
            foreach (DiamondUIDirector director in FindObjectsOfType<DiamondUIDirector>())
            {
                director.updateUI();
            }
        }
    }
}
