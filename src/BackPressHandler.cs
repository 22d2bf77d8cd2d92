/*
 * Escape presses go to a static stack of listeners shared by every instance, and each press is
 * offered only to the most recently added listener.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackPressHandler : MonoBehaviour
{
    static List<BackPressListener> listeners = new List<BackPressListener>();

    void Start()
    {
        DontDestroyOnLoad(this);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            onBackPress();
        }
    }

    void onBackPress()
    {
        if (listeners.Count > 0)
        {
            // The top listener is popped only when it reports the press handled; otherwise it
            // stays on top and gets the next press too.
            bool isHandled = listeners[listeners.Count - 1].onBackPress();
            if (isHandled)
            {
                listeners.RemoveAt(listeners.Count - 1);
            }
            // else, do nothing, to let Unity engine handling back press itself
        }
    }

    public static void addListener(BackPressListener listener)
    {
        // A listener that is already registered is not added again and keeps its position in the
        // stack.
        if (listeners.IndexOf(listener) < 0)
        {
            listeners.Add(listener);
        }
    }

    public static void removeListener(BackPressListener listener)
    {
        listeners.Remove(listener);
    }
}
