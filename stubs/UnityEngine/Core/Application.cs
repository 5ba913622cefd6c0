// Stand-in for Unity's Application (UnityEngine): data folder, quit, system language.
using System;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        English
    }

    public class Application
    {
        static string s_PersistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "data");

        // Stand-in: settable; the folder is created when first asked for, as Unity's always exists.
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set { s_PersistentDataPath = value; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static SystemLanguage systemLanguage { get; } = SystemLanguage.English;

        public static void Quit()
        {
            Engine.quitRequested = true;
        }

        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
        }
    }
}
