using Evvezo.Utils;
using UnityEngine;

namespace QuaroNor
{
    /// <summary>
    /// Sound effects and the music player (soundImpl) that plays the songs. Created on first use
    /// and kept across scenes.
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        private const string PREFS_SOUND_FX = "soundfx_setting";

        public SoundManagerImpl soundImpl;
        public AudioClip clickClip;
        private AudioSource effectSource;

        public static SoundManager instance
        {
            get { return SingletonMono<SoundManager>.Instance; }
        }

        void Awake()
        {
            effectSource = gameObject.AddComponent<AudioSource>();
            effectSource.playOnAwake = false;
            clickClip = Resources.Load<AudioClip>("click");
            checkToSwitchSoundImpl();
        }

        public static void playSoundOnClick()
        {
            instance.playClip(instance.clickClip);
        }

        public void playClip(AudioClip clip)
        {
            if (clip != null && PlayerPrefs.GetInt(PREFS_SOUND_FX, 1) == 1)
            {
                effectSource.PlayOneShot(clip);
            }
        }

        public void stopClip(AudioClip clip)
        {
            if (effectSource.clip == clip)
            {
                effectSource.Stop();
            }
        }

        /// <summary>
        /// Songs play through Unity's audio, the only player the game has.
        /// </summary>
        public void checkToSwitchSoundImpl()
        {
            if (soundImpl == null)
            {
                soundImpl = new UnityAudio();
                soundImpl.init();
            }
        }

        public void unloadSoundMp3()
        {
            soundImpl.stop();
            soundImpl.unloadSong();
        }
    }
}
