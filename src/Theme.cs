using QuaroNor;
using UnityEngine;

/// <summary>
/// The look of the game scene: TwistTheme1 or TwistTheme2.
/// </summary>
public enum Theme
{
    THEME_1,
    THEME_2
}

/// <summary>
/// Picks the theme at start and alternates it each time the player goes back to the song list.
/// </summary>
public static class ThemeHelper
{
    private const string PREFS_THEME = "current_theme";

    public static void initTheme()
    {
        GameSystem.currentTheme = (Theme)PlayerPrefs.GetInt(PREFS_THEME, 0);
        Utils.Log("ThemeHelper", "initTheme: " + GameSystem.currentTheme);
    }

    public static void switchTheme()
    {
        GameSystem.currentTheme = GameSystem.currentTheme == Theme.THEME_1 ? Theme.THEME_2 : Theme.THEME_1;
        PlayerPrefs.SetInt(PREFS_THEME, (int)GameSystem.currentTheme);
        PlayerPrefs.Save();
    }
}

/// <summary>
/// How a song is played: 0 normal, 1 endless, 2 challenge (GameManager.getGameMode).
/// </summary>
public enum GameMode
{
    NORMAL,
    ENDLESS,
    CHALLENGE
}
