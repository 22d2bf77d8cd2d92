using UnityEngine;

/// <summary>
/// Keys, ids and share texts. The per-platform ones are filled by initPlatformBaseConstants.
/// </summary>
public static class Constant
{
    public static bool DEBUG_MODE = false;

    /// <summary>
    /// The game server, from the environment variable GAME_SERVER_URL; this machine by default.
    /// </summary>
    public static string SERVER_URL = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:8765";

    /// <summary>
    /// Where pushed songs' files are, from the environment variable GAME_SONGS_URL; the game
    /// server's files on this machine by default.
    /// </summary>
    public static string SONGS_URL = System.Environment.GetEnvironmentVariable("GAME_SONGS_URL") ?? "http://127.0.0.1:8765/files/";

    public static string APP_ID;
    public static string APPFLYER_KEY = "appsflyer-dev-key";
    public static string LINK_SHARE;

    public const string KEY_LAST_TIME_GET_LANGUAGE = "last_time_get_language";
    public const string KEY_REVISION_LANGUAGE = "revision_language";
    public const string LOCALIZATION_FOLDER = "Localization";
    public const string KEY_CONFIRM_SIGN_IN_GAME_SERVICE = "confirm_sign_in_game_service";
    public const string KEY_CLOUD_ONCE_SIGNED_IN = "cloud_once_signed_in";

    public static string shareTitle = "Tap to the beat with me!";
    public static string shareTitleForTwitter = "Tap to the beat with me! #musicgame";
    public static string shareImageURL = "https://share.example/musicgame/share.png";
    public static string[] hashtags = { "#musicgame", "#rhythm" };

    public static void initPlatformBaseConstants()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            APP_ID = "1000000000";
            LINK_SHARE = "https://apps.apple.com/app/id" + APP_ID;
        }
        else
        {
            APP_ID = "com.example.musicgame";
            LINK_SHARE = "https://play.google.com/store/apps/details?id=" + APP_ID;
        }
    }
}

public static class Config
{
    /// <summary>
    /// How often the language files are checked for updates, in milliseconds (one day).
    /// </summary>
    public const long TIME_TO_GET_UPDATE_LANGUAGE = 24L * 60 * 60 * 1000;
}
