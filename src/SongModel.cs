using System.Collections.Generic;
using System.IO;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

namespace SongModel
{
    /// <summary>
    /// A song's track file, kept plain: {"duration": s, "tracks": [{"notes": [{"time": s, "side":
    /// 0|1}, ...], "checkPoints": [note index, note index, note index]}]}.
    /// </summary>
    public class Song
    {
        public float duration;
        public List<Track> tracks;

        /// <summary>
        /// Reads a built-in song from Resources and a downloaded one from
        /// persistentDataPath/file.bytes (where SongHelper saves it); throws when it cannot.
        /// </summary>
        public static Song fromEncryptedFile(MonoBehaviour behaviour, SongData songData)
        {
            string text = songData.isLocalSong()
                ? Resources.Load<TextAsset>(songData.file).text
                : File.ReadAllText(Path.Combine(Application.persistentDataPath, songData.file) + ".bytes");
            Song song = JsonReader.Deserialize<Song>(text);
            if (song == null || song.tracks == null || song.tracks.Count == 0)
            {
                throw new InvalidDataException("no track in " + songData.file);
            }
            return song;
        }
    }

    /// <summary>
    /// The notes in time order; checkPoints are the indexes of the notes that give the three stars.
    /// </summary>
    public class Track
    {
        public List<Note> notes;
        public List<int> checkPoints;
    }

    /// <summary>
    /// A beat of the song: the ball lands on it at time; side 0 is left, 1 right.
    /// </summary>
    public class Note
    {
        public float time;
        public int side;
    }
}
