/*
 * Score record linking a user, song id, score and stars, plus a wrapper that lists records under
 * result.
 */
namespace QuaroNor.Parse
{
    public class Record
    {
        public ParseUser user;
        public string songId;
        public int score;
        public int stars;
        internal bool isLocalRecord;
    }

    public class RecordResponseSuccess
    {
        public System.Collections.Generic.List<Record> result;
    }
}
