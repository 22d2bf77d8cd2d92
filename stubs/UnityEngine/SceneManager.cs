// Stand-in for the Unity engine (stubs/UnityEngine): SceneManager. Scene assets are not here:
// loading a scene runs the builder that the host registered for that name (StandIn.RegisterScene),
// else the scene is empty. Asynchronous loads and unloads happen at the start of the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Only 0 or 1, unlike Unity, which also reports progress in between.
        /// </summary>
        public float progress { get { return isDone ? 1 : 0; } }
        public event Action<AsyncOperation> completed;

        internal void finish()
        {
            isDone = true;
            if (completed != null) completed(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal class SceneData
    {
        static int nextHandle;
        public readonly int handle = ++nextHandle;
        public string name;
        public bool isLoaded;
    }

    public struct Scene
    {
        readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name { get { return data == null ? null : data.name; } }
        /// <summary>
        /// Gives the scene name, unlike Unity, which gives the scene asset's path.
        /// </summary>
        public string path { get { return name; } }
        public bool isLoaded { get { return data != null && data.isLoaded; } }
        public int handle { get { return data == null ? 0 : data.handle; } }

        public GameObject[] GetRootGameObjects()
        {
            SceneData d = data;
            return StandIn.liveObjects().Where(g => g.transform.parent == null && g.sceneData == d).ToArray();
        }
    }

    public static class SceneManager
    {
        internal static SceneData activeScene;
        internal static SceneData dontDestroyScene;
        static List<SceneData> loaded = new List<SceneData>();
        static List<Action> queue = new List<Action>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        internal static void reset()
        {
            activeScene = new SceneData { name = "Boot", isLoaded = true };
            dontDestroyScene = new SceneData { name = "DontDestroyOnLoad", isLoaded = true };
            loaded = new List<SceneData> { activeScene };
            queue.Clear();
            sceneLoaded = null;
            sceneUnloaded = null;
        }

        static SceneManager() { reset(); }

        public static Scene GetSceneByName(string name) { return new Scene(loaded.FirstOrDefault(s => s.name == name)); }

        public static void LoadScene(string name) { LoadScene(name, LoadSceneMode.Single); }
        /// <summary>
        /// Loads at once, inside this call, unlike Unity, which completes a synchronous load in the
        /// next frame.
        /// </summary>
        public static void LoadScene(string name, LoadSceneMode mode) { load(name, mode); }

        public static AsyncOperation LoadSceneAsync(string name) { return LoadSceneAsync(name, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            queue.Add(() => { load(name, mode); op.finish(); });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string name)
        {
            SceneData scene = loaded.FirstOrDefault(s => s.name == name);
            if (scene == null)
            {
                Debug.LogError("Scene to unload is invalid: " + name);
                return null;
            }
            var op = new AsyncOperation();
            queue.Add(() => { unload(scene); op.finish(); });
            return op;
        }

        internal static void processQueue()
        {
            var now = queue.ToList();
            queue.Clear();
            foreach (Action a in now) a();
        }

        static void unload(SceneData scene)
        {
            if (!scene.isLoaded) return;
            foreach (GameObject go in new Scene(scene).GetRootGameObjects()) StandIn.destroyNow(go);
            scene.isLoaded = false;
            loaded.Remove(scene);
            if (scene == activeScene) activeScene = loaded.FirstOrDefault() ?? new SceneData { name = "Empty", isLoaded = true };
            if (sceneUnloaded != null) sceneUnloaded(new Scene(scene));
        }

        static void load(string name, LoadSceneMode mode)
        {
            Debug.Log("[SceneManager] load " + name + " (" + mode + ")");
            if (mode == LoadSceneMode.Single)
                foreach (SceneData s in loaded.ToList()) unload(s);
            var scene = new SceneData { name = name, isLoaded = true };
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single) activeScene = scene;
            Action builder;
            if (StandIn.sceneBuilders.TryGetValue(name, out builder))
            {
                SceneData previous = StandIn.buildingScene;
                StandIn.buildingScene = scene;
                try { builder(); }
                catch (Exception e) { StandIn.logException(e); }
                finally { StandIn.buildingScene = previous; }
            }
            if (sceneLoaded != null) sceneLoaded(new Scene(scene), mode);
        }
    }
}
