// Stand-in for Unity's SceneManager: a load destroys the root objects not kept and lets the host
// build the scene's objects through sceneLoaded, at the end of the frame.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.LoadScene(sceneBuildIndex, null);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            var op = new AsyncOperation();
            Engine.LoadScene(sceneBuildIndex, op);
            return op;
        }

        internal static void OnLoaded(int buildIndex)
        {
            if (sceneLoaded != null)
                sceneLoaded(new Scene { buildIndex = buildIndex }, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            sceneLoaded = null;
        }
    }
}
