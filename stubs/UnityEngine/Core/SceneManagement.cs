// Stand-in for Unity's SceneManagement (UnityEngine.SceneManagement): one loaded scene plus DontDestroyOnLoad.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly string m_Name;

        internal Scene(string name)
        {
            m_Name = name;
        }

        public bool isLoaded
        {
            get { return m_Name == SceneManager.ActiveSceneName || m_Name == SceneManager.DontDestroyOnLoadName; }
        }
    }

    public class SceneManager
    {
        internal const string ActiveSceneName = "Main";
        internal const string DontDestroyOnLoadName = "DontDestroyOnLoad";

        public static Scene GetActiveScene()
        {
            return new Scene(ActiveSceneName);
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(name);
        }

        // Scenes only differ by name here: nothing is kept of which scene an object is in.
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
        }
    }
}
