/*
 * Sends named server functions a JSON body and returns a Response at once, which is filled when
 * the POST finishes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Pathfinding.Serialization.JsonFx;
using TapBattle.Networking;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Calls the game server's cloud functions: POST {SERVER_URL}/functions/{name} with a JSON body.
/// </summary>
public static class ParseConnection
{
    public static Response sendRequest(string function, Dictionary<string, string> args)
    {
        // Null arguments send an empty object, {}.
        return sendRequestWithUploadHandler(function, args == null ? "{}" : JsonWriter.Serialize(args));
    }

    /// <summary>
    /// The arguments are key, value, key, value, ...
    /// </summary>
    public static Response sendRequest(string function, params object[] keyValues)
    {
        var args = new Dictionary<string, object>();
        // A trailing key without a value is dropped: ("a", 1, "b") sends {"a":1}.
        for (int i = 0; i + 1 < keyValues.Length; i += 2)
        {
            args[(string)keyValues[i]] = keyValues[i + 1];
        }
        return sendRequestWithUploadHandler(function, JsonWriter.Serialize(args));
    }

    public static Response sendRequestWithUploadHandler(string function, string jsonBody)
    {
        Response response = new Response();
        // The coroutine runs on GameSystem.instance, created on first use, so callers need no
        // behaviour of their own.
        GameSystem.instance.StartCoroutine(post(Constant.SERVER_URL + "/functions/" + function, jsonBody, response));
        return response;
    }

    private static IEnumerator post(string url, string jsonBody, Response response)
    {
        UnityWebRequest request = new UnityWebRequest(url, "POST");
        request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jsonBody));
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        yield return request.SendWebRequest();
        // answer gets the request whether it succeeded or failed; the request is disposed right
        // after, so answer must read what it needs before returning.
        NetworkRequest.answer(request, response);
        request.Dispose();
    }
}
