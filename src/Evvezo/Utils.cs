using UnityEngine;

namespace Evvezo.Utils
{
    /// <summary>
    /// What a rewarded video pays for: the placement it was shown for.
    /// </summary>
    public enum TypeReward
    {
        SONG,
        REVIVE,
        DIAMOND,
        BALL
    }

    public enum RewardVideoResult
    {
        FINISH_REWARD_ADS,
        JUST_CLOSE
    }

    /// <summary>
    /// A behaviour with one instance, found in the scene or created on first use and kept across
    /// scenes.
    /// </summary>
    public class SingletonMono<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                }
                if (instance == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<T>();
                }
                return instance;
            }
        }

        public static bool IsInstanceValid()
        {
            return instance != null;
        }
    }
}
