using System;
using System.IO;
using UnityEngine;

namespace DownloadCommander
{
    /// <summary>
    /// Scene singleton that owns the settings and read buffers of all downloads. Each Download runs
    /// its job on a thread and a coroutine on this object polls it every frame.
    /// </summary>
    public class Downloader : MonoBehaviour
    {
        [Serializable]
        public class Configuration
        {
            public bool debug = false;
            public int bufferSize = 64 * 1024;
            public int initialPoolSize = 4;
            // Seconds.
            public float connectTimeout = 10f;
            public float dataReadTimeout = 10f;
            public float delayAfterEndOfData = 1f;
            public float delayAfterNetworkError = 3f;
            public string partialFileExtension = ".part";
            public string downloadingFileExtension = ".downloading";
        }

        public static Downloader instance;

        public Configuration configuration = new Configuration();

        private MemoryPool memoryPool;

        void Awake()
        {
            instance = this;
            memoryPool = new MemoryPool(configuration);
        }

        void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        /// <summary>
        /// A download (not started) of url to Application.temporaryCachePath under the URL's file
        /// name; null without a Downloader.
        /// </summary>
        public static Download DownloadToTemporaryCacheDirectory(string url)
        {
            if (instance == null)
            {
                return null;
            }
            string path = Path.Combine(Application.temporaryCachePath, DCUtils.FilenameFromUrl(url));
            return new Download(instance, instance.memoryPool, url, new DownloadedToFile(instance.configuration, path));
        }
    }
}
