// Stand-in for UnityEngine.SceneManagement (Unity engine, not available from a registry).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        readonly int h;
        internal Scene(int handle) { h = handle; }
        public int handle => h;
        /// <summary>
        /// The handle doubles as the build index here; in Unity a handle is a separate runtime id.
        /// </summary>
        public int buildIndex => h >= 0 && h < SceneManager.names.Count ? h : -1;
        public string name => h == SceneManager.DontDestroyOnLoadHandle ? "DontDestroyOnLoad" : buildIndex >= 0 ? SceneManager.names[h] : "";
        /// <summary>
        /// Always built from a fixed folder and the name here, not read from build settings as in
        /// Unity.
        /// </summary>
        public string path => buildIndex >= 0 ? "Assets/Scenes/" + name + ".unity" : "";
        public bool IsValid() => buildIndex >= 0 || h == SceneManager.DontDestroyOnLoadHandle;
        /// <summary>
        /// An invalid scene gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            int me = h;
            return Engine.SceneObjects().Where(g => g.transform.parent == null && g.sceneHandle == me).ToArray();
        }
        public bool Equals(Scene other) => h == other.h;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => h;
        public static bool operator ==(Scene a, Scene b) => a.h == b.h;
        public static bool operator !=(Scene a, Scene b) => a.h != b.h;
    }

    public static class SceneManager
    {
        internal const int DontDestroyOnLoadHandle = -2, AssetHandle = -3;
        internal static readonly List<string> names = new List<string>();
        internal static readonly List<Action> builders = new List<Action>();
        internal static int ActiveHandle = -1;
        static int? pending;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCountInBuildSettings => names.Count;
        public static Scene GetActiveScene() => new Scene(ActiveHandle);
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= names.Count) { Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded"); return; }
            pending = sceneBuildIndex;
        }
        public static void LoadScene(string sceneName) => LoadScene(SceneUtility.GetBuildIndexByScenePath(sceneName));

        internal static void ProcessPendingLoad()
        {
            if (pending is int i) { pending = null; Engine.LoadScene(i); }
        }
        internal static void SetActive(int index) => ActiveHandle = index;
        internal static Action Builder(int index) => index >= 0 && index < builders.Count ? builders[index] : null;
        internal static void RaiseLoaded(int index) => sceneLoaded?.Invoke(new Scene(index), LoadSceneMode.Single);
        internal static void ResetScenes() { names.Clear(); builders.Clear(); ActiveHandle = -1; pending = null; sceneLoaded = null; }
    }

    public static class SceneUtility
    {
        public static int GetBuildIndexByScenePath(string scenePath)
        {
            var name = System.IO.Path.GetFileNameWithoutExtension(scenePath);
            return SceneManager.names.IndexOf(scenePath) is int i && i >= 0 ? i : SceneManager.names.IndexOf(name);
        }
        public static string GetScenePathByBuildIndex(int buildIndex) => new Scene(buildIndex).path;
    }
}
