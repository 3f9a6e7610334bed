// Stand-in for the Unity engine (not Unity's code): scenes. The names are those the host
// registers with Engine.RegisterScene; a load replaces the active scene on the next frame.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    internal sealed class SceneData
    {
        public SceneData(string name) => Name = name;
        public string Name { get; }
    }

    public readonly struct Scene
    {
        private readonly SceneData _data;
        internal Scene(SceneData data) => _data = data;
        public string name => _data?.Name;
        public GameObject[] GetRootGameObjects() => Engine.Roots(_data);
    }

    public static class SceneManager
    {
        internal static SceneData ActiveSceneData;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(ActiveSceneData);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            if (Engine.HasScene(sceneName)) Engine.QueueLoad(sceneName, operation);
            else Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
            return operation;
        }

        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);

        internal static void ResetState()
        {
            ActiveSceneData = null;
            sceneLoaded = null;
        }
    }
}
