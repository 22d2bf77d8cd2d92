/*
 * Shows the user's gift box count and hides itself half a second after the count reaches zero. It
 * listens for count changes only while enabled; setInactive is called by name through Invoke, so
 * renaming it breaks the hide.
 */
using QuaroNor;
using TapBattle;
using UnityEngine;
using UnityEngine.UI;

public class GiftBoxButton : MonoBehaviour, EventListener<GiftBoxChangingEvent>
{
    public Text textGiftBox;

    public void OnEvent(GiftBoxChangingEvent newEvent)
    {
        if (newEvent.giftBox > 0) {
            textGiftBox.text = "x" + newEvent.giftBox.ToString();
        } else {
            Invoke("setInactive", 0.5f);
        }
    }

    void setInactive() {
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        textGiftBox.text = "x" + User.main.giftboxes;
        EventRegister.StartEventListener<GiftBoxChangingEvent>(this);
    }
    void OnDisable()
    {
        EventRegister.StopEventListener<GiftBoxChangingEvent>(this);
    }
}
