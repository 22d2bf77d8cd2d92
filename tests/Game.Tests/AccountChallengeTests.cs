using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using QuaroNor;
using QuaroNor.Parse;
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Log-in, leaderboards, the weekly challenge and downloaded images, run by a player.</summary>
    public class AccountChallengeTests : EngineTest
    {
        static T image<T>(string name) where T : Component { return Kit.obj(name, null, typeof(Image), typeof(T)).GetComponent<T>(); }

        static void load(Component c, string url, string folder, string file)
        {
            if (c is NetworkAvatar a) a.load(new AvatarUIData { url = url, folder = folder, filename = file, alternativeImagePath = "avatar_default" });
            else ((NetworkImage)c).load(new NetworkImageData(url, file, folder, "avatar_default"));
        }

        [Fact]
        public void ImagesAreDownloadedOnceThenReadFromTheDiskCacheAndAFailedOneKeepsTheFallback()
        {
            const string dir = "imagetest/";
            string folder = Path.Combine(Application.persistentDataPath, dir);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            var files = new Dictionary<string, byte[]> { { "/flag.png", ChallengeScenes.png(16) }, { "/g1-s120.png", ChallengeScenes.png(24) }, { "/b.png", ChallengeScenes.png(12) } };
            using (var host = new ImageHost(files))
            {
                files["/people/g1"] = Encoding.UTF8.GetBytes("{\"photos\":[{\"url\":\"" + host.url + "/g1-s100.png\",\"metadata\":{\"primary\":true,\"source\":{\"type\":\"PROFILE\"}}}]}");
                var flagData = new NetworkImageData(host.url + "/flag.png", "flag.png", dir, "avatar_default");
                var flag = image<NetworkImage>("Flag");
                flag.load(flagData);
                Assert.Equal("avatar_default", flag.GetComponent<Image>().sprite.name);
                Assert.True(Kit.until(() => ChallengeScenes.width(flag) == 16, 600));
                Assert.True(File.Exists(folder + "flag.png"));
                var again = image<NetworkImage>("Flag2");
                again.load(flagData);
                Assert.Equal(16, ChallengeScenes.width(again));
                Assert.Equal(1, host.requests);

                // A Google avatar: its address comes from the people API, asked for at 120 pixels.
                var face = image<NetworkAvatar>("Avatar");
                face.load(new AvatarUIData { url = host.url + "/people/g1", folder = dir, filename = "g1_avatars.jpg", alternativeImagePath = "avatar_default", fromGoogle = true });
                Assert.True(Kit.until(() => ChallengeScenes.width(face) == 24, 600));

                // Failed downloads keep the fallback and cache nothing.
                var lost = image<NetworkImage>("Lost");
                lost.load(new NetworkImageData(host.url + "/missing.png", "missing.png", dir, "avatar_default"));
                var nobody = image<NetworkAvatar>("Nobody");
                nobody.load(new AvatarUIData { url = host.url + "/nobody.png", folder = dir, filename = "nobody.jpg", alternativeImagePath = "avatar_default" });
                Assert.True(Kit.until(() => host.requests == 5 && StandIn.PendingWebRequests == 0, 600));
                StandIn.RunFrames(2);
                Assert.Equal("avatar_default", lost.GetComponent<Image>().sprite.name);
                Assert.Equal("avatar_default", nobody.GetComponent<Image>().sprite.name);
                Assert.False(File.Exists(folder + "missing.png") || File.Exists(folder + "nobody.jpg"));

                // A row given another picture while its first download waits in the queue shows and
                // caches the second picture, never the first one under the second's name.
                foreach (System.Type type in new[] { typeof(NetworkAvatar), typeof(NetworkImage) })
                {
                    int before = host.requests;
                    ChallengeScenes.cached(dir + type.Name + "b.jpg");
                    load(Kit.obj("Busy", null, typeof(Image), type).GetComponent(type), host.url + "/flag.png", dir, type.Name + "busy.jpg");
                    var row = Kit.obj("Row", null, typeof(Image), type).GetComponent(type);
                    load(row, host.url + "/flag.png", dir, type.Name + "a.jpg");
                    load(row, host.url + "/b.png", dir, type.Name + "b.jpg");
                    Assert.Equal(8, ChallengeScenes.width(row));
                    Assert.True(Kit.until(() => host.requests == before + 2 && StandIn.PendingWebRequests == 0, 600));
                    StandIn.RunFrames(2);
                    Assert.Equal(12, ChallengeScenes.width(row));
                    Assert.Equal(ChallengeScenes.png(12), File.ReadAllBytes(folder + type.Name + "b.jpg"));
                }
            }
        }
    }
}
