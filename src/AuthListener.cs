/*
 * Static events announce login, logout and song-record updates to any subscriber. Each notify
 * method raises its event only when at least one handler is attached, so calling it with no
 * subscribers does nothing.
 */
using UnityEngine;

public class AuthListener
{
    public delegate void OnLoggedIn();
    public static event OnLoggedIn onLoggedIn;
    public delegate void OnLoggedOut();
    public static event OnLoggedOut onLoggedOut;
    public delegate void OnSongRecordsUpdated();
    public static event OnSongRecordsUpdated onSongRecordsUpdated;

    public static void notifyOnLoggedIn()
    {
        if (onLoggedIn != null)
        {
            onLoggedIn();
        }
    }

    public static void notifyOnLoggedOut()
    {
        if (onLoggedOut != null)
        {
            onLoggedOut();
        }
    }

    public static void notifyOnSongRecordsUpdated()
    {
        if (onSongRecordsUpdated != null)
        {
            onSongRecordsUpdated();
        }
    }
}
