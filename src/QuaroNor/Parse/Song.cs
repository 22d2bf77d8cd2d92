/*
 * Song metadata data class, with SongListResponse wrapping a list under result. A new Song starts
 * with revision 1, type "stars", offsetTime -0.4 and maxDuration "0"; its other fields keep their
 * type defaults until assigned.
 */
using System.Collections.Generic;

namespace QuaroNor.Parse
{
    public class Song
    {
        public string songId;
        public int revision = 1;
        public string title;
        public string artist;
        public string type = "stars";
        public int starsToUnlock;
        public string leaderboardId;
        public string baseUrl;
        public bool isNewSong;
        public int star1;
        public int star2;
        public int star3;
        public float offsetTime=-0.4f;
        public int sortIndex;
        public string maxDuration="0";
        public int price;
        public string urlAudio;

        public string urlTrack;
        public string baseUrl2;
        public string baseUrl3;
        public string baseUrl4;
    }

    internal class SongListResponse
    {
        public List<Song> result;
    }
}
