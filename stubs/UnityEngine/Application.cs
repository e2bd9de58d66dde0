// Stand-in for UnityEngine.Application (UnityEngine.CoreModule): settable folders and platform facts, log events.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        static string s_dataPath, s_streaming, s_persistent, s_temp;
        public static string dataPath { get { return s_dataPath ?? Full("Assets"); } set { s_dataPath = value; } }
        public static string streamingAssetsPath { get { return s_streaming ?? dataPath + "/StreamingAssets"; } set { s_streaming = value; } }
        public static string persistentDataPath { get { return s_persistent ?? Full("PersistentData"); } set { s_persistent = value; } }
        public static string temporaryCachePath { get { return s_temp ?? Full("TemporaryCache"); } set { s_temp = value; } }
        static string Full(string dir) { return Path.GetFullPath(dir).Replace('\\', '/'); }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isPlaying => true;
        public static bool isEditor { get; set; }
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.example.game";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string lastOpenedURL { get; private set; }

        /// <summary>
        /// Unlike Unity, which opens the URL in a browser, this stub only records it and logs it.
        /// </summary>
        public static void OpenURL(string url) { lastOpenedURL = url; Debug.Log("Application.OpenURL " + url); }
        /// <summary>
        /// Unlike Unity, which shuts the player down, this stub only raises the quitting event and
        /// the program keeps running.
        /// </summary>
        public static void Quit() { quitting?.Invoke(); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e) { Console.WriteLine("log handler failed: " + e); }
        }
    }
}
