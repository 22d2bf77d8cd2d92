using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Pathfinding.Serialization.JsonFx;
using QuaroNor;
using QuaroNor.Parse;
using UnityEngine;

/// <summary>
/// One entry of the song list, and the list itself: the songs built into the game
/// (Resources/songs), the server's list cached from the last start, and new songs announced by a
/// push message.
/// </summary>
public class SongData
{
    public const string END_LESS = "endless";
    private const string PREFS_SONG_LIST_FROM_SERVER = "song_list_from_server";
    private const string PREFS_NEW_SONGS = "new_songs_cached";

    public static List<SongData> songList = new List<SongData>();

    public string songId;
    public string title;
    public string type = "stars";
    public string file;
    public string mp3;
    public string urlAudio;
    public string urlTrack;
    public int starsToUnlock;
    public int price;
    public int revision;
    public double sortIndex;
    public bool isNewSong;
    public bool isEncrypted;
    public bool fromDevice;
    public bool fromBuiltin;
    public float maxDuration;
    public CloudOnce.Internal.UnifiedLeaderboard leaderboard;

    private static void Log(object message)
    {
        Utils.Log("SongData", message);
    }

    public SongData()
    {
    }

    /// <summary>
    /// A song from the server: its files are downloaded under "encrypted/".
    /// </summary>
    public SongData(Song song)
    {
        songId = song.songId;
        title = song.title;
        type = song.type;
        starsToUnlock = song.starsToUnlock;
        price = song.price;
        revision = song.revision;
        sortIndex = song.sortIndex;
        isNewSong = song.isNewSong;
        urlAudio = song.urlAudio;
        urlTrack = song.urlTrack;
        file = "encrypted/" + songId;
        mp3 = "encrypted/mp3/" + songId;
        isEncrypted = true;
        float.TryParse(song.maxDuration, NumberStyles.Float, CultureInfo.InvariantCulture, out maxDuration);
        if (!string.IsNullOrEmpty(song.leaderboardId))
        {
            leaderboard = new CloudOnce.Internal.UnifiedLeaderboard(song.leaderboardId, song.leaderboardId);
        }
    }

    /// <summary>
    /// Bundled songs have revision -99: their files are in the game's Resources.
    /// </summary>
    public bool isLocalSong()
    {
        return revision == -99;
    }

    public static void buildSongList()
    {
        songList = JsonReader.Deserialize<List<SongData>>(Resources.Load<TextAsset>("songs").text);
        foreach (SongData song in songList)
        {
            song.fromBuiltin = true;
        }

        string cached = PlayerPrefs.GetString(PREFS_SONG_LIST_FROM_SERVER, null);
        if (!string.IsNullOrEmpty(cached))
        {
            try
            {
                songList.AddRange(parseSongListFromServer(cached));
            }
            catch (Exception e)
            {
                Debug.LogError("buildSongList: cached server list: " + e.Message);
            }
        }
        loadNewSongsCached();
        sortSongList();
        checkToReorderSongs();
        Log("buildSongList: " + songList.Count + " songs");
    }

    public static List<SongData> parseSongListFromServer(string response)
    {
        SongListResponse songListResponse = JsonReader.Deserialize<SongListResponse>(response);
        return songListResponse.result.Select(song => new SongData(song)).ToList();
    }

    /// <summary>
    /// By level (sortIndex); the endless entry always comes last.
    /// </summary>
    public static void sortSongList()
    {
        songList = songList.OrderBy(song => song.songId == END_LESS).ThenBy(song => song.sortIndex).ToList();
    }

    /// <summary>
    /// Keeps the list in star order: a song never comes after one that needs more stars. Songs
    /// that need the same stars keep their order.
    /// </summary>
    public static void checkToReorderSongs()
    {
        songList = songList.OrderBy(song => song.songId == END_LESS).ThenBy(song => song.starsToUnlock).ToList();
    }

    /// <summary>
    /// Keeps a song announced by a push message, so that later starts list it too.
    /// </summary>
    public static void AddToListNewSong(SongData songData)
    {
        List<SongData> newSongs = loadNewSongs();
        newSongs.RemoveAll(song => song.songId == songData.songId);
        newSongs.Add(songData);
        PlayerPrefs.SetString(PREFS_NEW_SONGS, JsonWriter.Serialize(newSongs));
        PlayerPrefs.Save();
    }

    public static void loadNewSongsCached()
    {
        foreach (SongData song in loadNewSongs())
        {
            if (!songList.Any(listed => listed.songId == song.songId))
            {
                songList.Add(song);
            }
        }
    }

    private static List<SongData> loadNewSongs()
    {
        string saved = PlayerPrefs.GetString(PREFS_NEW_SONGS, null);
        return string.IsNullOrEmpty(saved) ? new List<SongData>() : JsonReader.Deserialize<List<SongData>>(saved);
    }
}
