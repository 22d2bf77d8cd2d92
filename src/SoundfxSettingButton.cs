/*
 * Switches between two looks: active shows the active icon, the active background and one title
 * color, inactive shows the other icon and color.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundfxSettingButton : MonoBehaviour {
    public GameObject iconActive;
    public GameObject iconInactive;
    public Text title;
    public GameObject bgActive;

    public void setActive(bool isActive) {
        iconActive.SetActive(isActive);
        iconInactive.SetActive(!isActive);
        bgActive.SetActive(isActive);
        if (isActive) {
            title.color = new Color(0.67058825f, 0.9411765f, 1);
        }
        else {
            title.color = new Color(0.45490196f, 0.62352943f, 0.80784315f);
        }
    }
	
}
