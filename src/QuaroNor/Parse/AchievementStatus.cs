/*
 * Plain data class holding one integer and one boolean; it is the value type of
 * ParseUser.achievements.
 */
namespace QuaroNor.Parse
{
    public class AchievementStatus
    {
        public int p;
        public bool s;
    }
}
