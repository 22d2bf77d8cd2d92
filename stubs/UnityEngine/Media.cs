// Stand-in for the Unity engine (stubs/UnityEngine): textures, sprites, audio, cameras and
// renderers. Nothing is drawn or heard: textures keep their bytes (a PNG's size is read from its
// header) and an AudioSource's time runs while it plays.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width, height;
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Texture
    {
        byte[] data;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        /// <summary>Keeps the bytes; a PNG's width and height come from its IHDR header.</summary>
        public bool LoadImage(byte[] bytes)
        {
            // Only bytes spelling PNG at offsets 1 to 3 are accepted, and they are kept undecoded;
            // a JPG gives false here, unlike Unity, which also loads JPG.
            if (bytes == null || bytes.Length < 24 || bytes[1] != 'P' || bytes[2] != 'N' || bytes[3] != 'G') return false;
            data = bytes;
            width = (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19];
            height = (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23];
            return true;
        }

        public byte[] EncodeToPNG()
        {
            // Returns the loaded bytes unchanged, or else a bare header with no pixel data, unlike
            // Unity, which encodes the pixels.
            if (data != null) return data;
            var png = new byte[33];
            new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 }.CopyTo(png, 0);
            png[16] = (byte)(width >> 24); png[17] = (byte)(width >> 16); png[18] = (byte)(width >> 8); png[19] = (byte)width;
            png[20] = (byte)(height >> 24); png[21] = (byte)(height >> 16); png[22] = (byte)(height >> 8); png[23] = (byte)height;
            png[24] = 8; png[25] = 6;
            return png;
        }

    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture == null ? "" : texture.name };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot); }
    }

    public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public class AudioClip : Object
    {
        /// <summary>Length in seconds; 0 when unknown (a placeholder plays on until stopped).</summary>
        public float length;
        public bool UnloadAudioData() { return true; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        public bool playOnAwake = true;
        public bool loop;
        bool playing;
        float startTime, startOffset, pausedAt = -1;

        public bool isPlaying
        {
            get
            {
                if (playing && !loop && clip != null && clip.length > 0 && time >= clip.length) playing = false;
                return playing;
            }
        }

        public float time
        {
            get
            {
                if (!playing) return pausedAt >= 0 ? pausedAt : startOffset;
                return startOffset + (Time.time - startTime) * pitch;
            }
            set { if (pausedAt >= 0) pausedAt = value; startOffset = value; startTime = Time.time; }
        }

        public void Play() { playing = clip != null; pausedAt = -1; startTime = Time.time; }
        public void Pause() { if (!playing) return; pausedAt = time; playing = false; }
        public void UnPause() { if (pausedAt < 0) return; startOffset = pausedAt; startTime = Time.time; pausedAt = -1; playing = true; }
        public void Stop() { playing = false; pausedAt = -1; startOffset = 0; }
        /// <summary>
        /// Plays nothing, unlike Unity, which plays the clip once.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot) { }
        public void PlayOneShot(AudioClip oneShot, float volumeScale) { }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        /// <summary>
        /// Returns the first active Camera whatever its tag, unlike Unity, which needs the
        /// MainCamera tag.
        /// </summary>
        public static Camera main { get { return Object.FindObjectOfType<Camera>(); } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public float widthMultiplier = 1;
        public float time = 5;
        public Color startColor = Color.white, endColor = Color.white;
        public void Clear() { }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public static class ScreenCapture
    {
        /// <summary>Writes a blank PNG at the path (relative ones under persistentDataPath).</summary>
        public static void CaptureScreenshot(string filename)
        {
            string path = System.IO.Path.IsPathRooted(filename) ? filename : System.IO.Path.Combine(Application.persistentDataPath, filename);
            System.IO.File.WriteAllBytes(path, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
        }
    }
}
