using Evvezo.Utils;
using System.Collections.Generic;
using QuaroNor;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The object that lives through every scene: it runs the coroutines that outlive a scene and
/// holds the app-wide state (current scene and theme, graphic settings, pending notifications and
/// new songs, the busy indicator). Created on first use.
/// </summary>
public class GameSystem : MonoBehaviour
{
    public static string currentScene { get; set; }
    public static Theme currentTheme;
    public static int graphicLevel = 2;
    public static bool openFromOneSignalNotification;
    public static List<Dictionary<string, string>> pendingNotifications = new List<Dictionary<string, string>>();
    public static float resumeTime;

    public List<SongData> pendingNewSongs = new List<SongData>();
    public bool perfectPointAnim;
    public bool bgLine;
    public bool scoreGainEffect;
    public bool jumpEffect;
    public bool ballTrail;
    public int deltaTime;

    private GameObject indicator;

    private static void Log(object message)
    {
        Utils.Log("GameSystem", message);
    }

    public static GameSystem instance
    {
        get { return SingletonMono<GameSystem>.Instance; }
    }

    void Awake()
    {
        gameObject.AddComponent<BackPressHandler>();
        perfectPointAnim = PlayerPrefs.GetInt("perfect_point_anim", 1) == 1;
        bgLine = PlayerPrefs.GetInt("ingame_bg_line", 1) == 1;
        scoreGainEffect = PlayerPrefs.GetInt("score_gain_effect", 1) == 1;
        jumpEffect = PlayerPrefs.GetInt("jump_effect", 1) == 1;
        ballTrail = PlayerPrefs.GetInt("ingame_ball_trail", 1) == 1;
        deltaTime = PlayerPrefs.GetInt("moving_delta_time", 0);
    }

    void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            resumeTime = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// A notification that arrives while the game runs waits here until the song list handles it.
    /// </summary>
    public static void onReceiveNotification(Dictionary<string, string> data)
    {
        Log("onReceiveNotification: " + string.Join(", ", data.Keys));
        pendingNotifications.Add(data);
    }

    public static void showIndicator(bool isShow, bool withBackground)
    {
        showIndicator(isShow, null, withBackground);
    }

    /// <summary>
    /// The busy indicator: a full-screen object with a message that blocks touches while shown.
    /// </summary>
    public static void showIndicator(bool isShow, string message = null, bool withBackground = false)
    {
        GameSystem system = instance;
        if (!isShow)
        {
            if (system.indicator != null)
            {
                Destroy(system.indicator);
                system.indicator = null;
            }
            return;
        }
        if (system.indicator == null)
        {
            system.indicator = new GameObject("Indicator");
            system.indicator.transform.SetParent(system.transform, false);
            system.indicator.AddComponent<Image>().color = new Color(0, 0, 0, withBackground ? 0.5f : 0);
            GameObject label = new GameObject("Message");
            label.transform.SetParent(system.indicator.transform, false);
            label.AddComponent<Text>();
        }
        system.indicator.GetComponentInChildren<Text>().text = message ?? "";
        Log("showIndicator: " + message);
    }
}
