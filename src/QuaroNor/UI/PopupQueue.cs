using System;
using System.Collections.Generic;

namespace QuaroNor.UI
{
    /// <summary>
    /// A popup of the song list: it shows itself and calls onDismiss when it closes.
    /// </summary>
    public interface Popup
    {
        void show(Action onDismiss);
    }

    public class DelegatePopup : Popup
    {
        private Action<Action> doShow;

        public DelegatePopup delegateShow(Action<Action> doShow)
        {
            this.doShow = doShow;
            return this;
        }

        public void show(Action onDismiss)
        {
            doShow(onDismiss);
        }
    }

    /// <summary>
    /// Shows the song list's popups one after another: the next when the shown one is dismissed.
    /// </summary>
    public static class PopupQueue
    {
        private static readonly Queue<Popup> popups = new Queue<Popup>();
        private static Popup showing;

        public static void enqueue(Popup popup)
        {
            popups.Enqueue(popup);
            if (showing == null)
            {
                showNext();
            }
        }

        public static void clear()
        {
            popups.Clear();
            showing = null;
        }

        private static void showNext()
        {
            if (popups.Count == 0)
            {
                showing = null;
                return;
            }
            Popup popup = popups.Dequeue();
            showing = popup;
            popup.show(() =>
            {
                if (showing == popup)
                {
                    showNext();
                }
            });
        }
    }
}
