// Stand-in for Unity's UnityEngine.Application, RuntimePlatform and QualitySettings (headless engine): answers from UnityStub.Engine.
using UnityStub;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxEditor = 16
    }

    public static class Application
    {
        public static RuntimePlatform platform { get { return Engine.Platform; } }

        public static string persistentDataPath { get { return Engine.PersistentDataPath; } }

        // Kept only: the frame loop runs on fixed simulated time.
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            PlayerPrefs.Save();
            Engine.RequestQuit();
        }
    }

    // Kept only: there is no display to sync with.
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
