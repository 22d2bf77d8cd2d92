/*
 * Coroutine helpers that fetch a URL with WWW, save the result to a file and report the outcome
 * through a callback. Each one must be run with StartCoroutine, and it resumes only after the
 * request has finished. Textures are saved as PNG, text as written, and raw bytes unchanged. Only
 * downloadTextFile and the progress overload of download create the target folder; the others need
 * it to exist already.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;

public class DownloadHelper
{

    public delegate void OnComplete(bool isSuccess);
    public delegate void OnCompleteString(string s);
    public delegate void OnCompleteTexture(Texture texture);
    public delegate void OnProgress(WWW www);

    private static void Log(object message)
    {
        QuaroNor.Utils.Log("DownloadHelper", message);
    }

    /// <summary>
    /// The callback runs before the PNG is written. The write sits outside the try, so a failure to
    /// encode or write ends the coroutine with an exception.
    /// </summary>
    public static IEnumerator downloadTexture(string url, string filePath, OnCompleteTexture onComplete)
    {

        WWW www = new WWW(url);
        yield return www;

        Texture2D texture = null;
        try
        {
            if (www.error == null)
            {
                texture = www.texture;
            }
            if (onComplete != null)
            {
                onComplete(texture);
            }
        }
        catch
        {
            // Reports null only when reading the texture failed, not when the callback threw.
            if (onComplete != null && texture == null)
            {
                onComplete(null);
            }
        }

        if (texture != null)
        {
            byte[] bytes = texture.EncodeToPNG();
            File.WriteAllBytes(filePath, bytes);
        }
    }

    public static IEnumerator downloadTextFile(string url, string filePath, OnCompleteString onComplete)
    {

        // Removing the file name leaves its folder, for example "cache/a.txt" becomes "cache/".
        string directory = filePath.Replace(Path.GetFileName(filePath), string.Empty);
        QuaroNor.Utils.ensureFolderExists(directory);
        WWW www = new WWW(url);

        yield return www;
        // A failed request writes nothing and reports null.
        string text = www.error == null ? www.text : null;
        if (text != null)
        {
            File.WriteAllText(filePath, text);
        }

        // If the callback itself throws, it is called a second time with null.
        try
        {
            if (onComplete != null) {
                onComplete(text);
            }
        }
        catch
        {
            if (onComplete != null)
            {
                onComplete(null);
            }
        }
    }

    /// <summary>
    /// Reports false on a request error, or when writing or the success callback throws. In that
    /// last case the callback has already received true.
    /// </summary>
    public static IEnumerator download(string url, string filePath, OnComplete onComplete)
    {
        Log("download start:" + url);
        WWW www = new WWW(url);

        yield return www;

        if (www.error != null)
        {
            Debug.LogError("Download error: " + www.error);
            if (onComplete != null)
            {
                onComplete(false);
            }
        }
        else
        {
            try
            {
                Log("Download complete to " + filePath);
                File.WriteAllBytes(filePath, www.bytes);

                if (onComplete != null)
                {
                    onComplete(true);
                }
            }
            catch
            {
                if (onComplete != null)
                {
                    onComplete(false);
                }
            }
        }
    }

    /// <summary>
    /// onProgress is called once, before the wait, with the live WWW object so that the caller can
    /// poll its progress. It has no null check, so it must be supplied.
    /// </summary>
    public static IEnumerator download(string url, string filePath, OnProgress onProgress, OnComplete onComplete)
    {
        Log("download start:" + url);
        string directory = filePath.Replace(Path.GetFileName(filePath), string.Empty);
        QuaroNor.Utils.ensureFolderExists(directory);
        WWW www = new WWW(url);

        onProgress(www);

        yield return www;

        if (www.error != null)
        {
            Debug.LogError("Download error: " + www.error);
            if (onComplete != null)
            {
                onComplete(false);
            }
        }
        else
        {
            try
            {
                Log("Download complete to " + filePath);
                File.WriteAllBytes(filePath, www.bytes);

                if (onComplete != null)
                {
                    onComplete(true);
                }
            }
            catch
            {
                if (onComplete != null)
                {
                    onComplete(false);
                }
            }
        }
    }

}
