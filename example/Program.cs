// The start: does the host's part of a device start and no more. It creates the boot scene's
// object (LoadingScene with its progress Text, OneSignalInitalizer), runs frames through the boot
// chain until the chain asks for the next scene and the server calls it made have answered, then
// prints what was loaded.
using System;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static int Main()
    {
        Console.WriteLine("Game server: " + Constant.SERVER_URL);
        string loaded = null;
        SceneManager.sceneLoaded += (scene, mode) => loaded = scene.name;

        var boot = new GameObject("LoadingScene");
        var progress = new GameObject("Progress");
        progress.transform.SetParent(boot.transform, false);
        boot.AddComponent<LoadingScene>().progress = progress.AddComponent<Text>();
        boot.AddComponent<OneSignalInitalizer>();

        StandIn.RunUntil(() => loaded != null, 1200);
        StandIn.RunUntil(() => StandIn.PendingWebRequests == 0, 600);
        StandIn.RunFrames(10);

        Console.WriteLine();
        Console.WriteLine("Songs: " + string.Join(", ", SongData.songList.ConvertAll(s => s.title)));
        Console.WriteLine("Next scene: " + (loaded ?? "(none)"));
        foreach (Exception e in StandIn.exceptions) Console.WriteLine("Script exception: " + e.Message);
        return loaded != null && StandIn.exceptions.Count == 0 ? 0 : 1;
    }
}
