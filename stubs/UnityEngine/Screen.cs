// Stand-in for UnityEngine's Screen and Resolution (UnityEngine.CoreModule): the display's state, set by the caller and by SetResolution.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
        public static float dpi = 320f;
        public static bool fullScreen = true;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;

        /// <summary>
        /// refreshRate is always 60 in this stub; Unity reports the display's actual rate.
        /// </summary>
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Rect safeArea { get { return new Rect(0f, 0f, width, height); } }

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
            fullScreen = fullscreen;
        }
    }
}
