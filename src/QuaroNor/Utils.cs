using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace QuaroNor
{
    /// <summary>
    /// Static helpers shared by the scripts: logging, colours, lists, files and hashing.
    /// </summary>
    public static class Utils
    {
        private const string PREFS_PLAYED_BEFORE = "played_before";

        public static void Log(string tag, object msg)
        {
            Debug.Log("[" + tag + "] " + msg);
        }

        public static Color setAlpha(this Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }

        public static string stringify<T>(List<T> list)
        {
            return list == null ? "null" : "[" + string.Join(", ", list) + "]";
        }

        public static string Md5Sum(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// The path is relative to persistentDataPath.
        /// </summary>
        public static bool doesFileExist(string relativePath)
        {
            return File.Exists(Path.Combine(Application.persistentDataPath, relativePath));
        }

        /// <summary>
        /// Takes an absolute folder, or one relative to persistentDataPath.
        /// </summary>
        public static void ensureFolderExists(string dir)
        {
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, dir));
        }

        public static List<T> filter<T>(List<T> list, Func<T, bool> predicate)
        {
            return list.Where(predicate).ToList();
        }

        /// <summary>
        /// Up to n items of the list in random order, each at most once.
        /// </summary>
        public static List<T> sample<T>(List<T> list, int n)
        {
            var pool = new List<T>(list);
            var result = new List<T>();
            while (result.Count < n && pool.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, pool.Count);
                result.Add(pool[index]);
                pool.RemoveAt(index);
            }
            return result;
        }

        /// <summary>
        /// True on the first start only: the first call marks the game as played.
        /// </summary>
        public static bool isPlayInTheFirstTime()
        {
            if (PlayerPrefs.GetInt(PREFS_PLAYED_BEFORE, 0) == 1)
            {
                return false;
            }
            PlayerPrefs.SetInt(PREFS_PLAYED_BEFORE, 1);
            PlayerPrefs.Save();
            return true;
        }

        public static IEnumerator loadFromPath(string url, Action<WWW> onLoaded)
        {
            WWW www = new WWW(url);
            yield return www;
            onLoaded(www);
        }
    }

    public static class Extensions
    {
        public static Vector3 setY(this Vector3 vector, float y)
        {
            vector.y = y;
            return vector;
        }

        /// <summary>
        /// The progress step stored on the device, which may be ahead of the game service while
        /// signed out: the achievement's progress in steps of its catalogue entry.
        /// </summary>
        public static int getLocalLevel(this CloudOnce.Internal.UnifiedAchievement achievement)
        {
            AchievementItemData item = AchievementHelper.achievementItemData.Find(data => data.achievement == achievement);
            int maxLevel = item == null ? 1 : item.maxLevel;
            return (int)Math.Round(achievement.Progress / 100 * maxLevel);
        }
    }
}
