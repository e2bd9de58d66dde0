// Stand-in for UnityEngine's Input, Touch and Gyroscope (UnityEngine.InputLegacyModule): the state is set by the caller (SetKey, SetMouseButton, mousePosition, SetTouches, gyro); EndFrame clears the one-frame states.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public float updateInterval { get; set; }
        public Quaternion attitude { get; set; } = Quaternion.identity;
        public Vector3 gravity { get; set; } = new Vector3(0f, 0f, -1f);
        public Vector3 rotationRate { get; set; }
        public Vector3 userAcceleration { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        /// <summary>
        /// Only buttons 0 to 2 are kept, so GetMouseButton, GetMouseButtonDown, GetMouseButtonUp
        /// and SetMouseButton throw IndexOutOfRangeException for any higher number, which Unity
        /// accepts for extra mouse buttons.
        /// </summary>
        static readonly bool[] s_Mouse = new bool[3], s_MouseDown = new bool[3], s_MouseUp = new bool[3];
        static readonly List<Touch> s_Touches = new List<Touch>();

        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static Gyroscope gyro { get; } = new Gyroscope();

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        public static bool GetMouseButton(int button) { return s_Mouse[button]; }
        public static bool GetMouseButtonDown(int button) { return s_MouseDown[button]; }
        public static bool GetMouseButtonUp(int button) { return s_MouseUp[button]; }

        public static int touchCount { get { return s_Touches.Count; } }
        public static Touch[] touches { get { return s_Touches.ToArray(); } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }

        // Presses (true) or releases (false) a key: down or up is reported until the next EndFrame.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && s_Held.Add(key))
            {
                s_Down.Add(key);
            }
            else if (!pressed && s_Held.Remove(key))
            {
                s_Up.Add(key);
            }
        }

        public static void SetMouseButton(int button, bool pressed)
        {
            if (s_Mouse[button] != pressed)
            {
                s_Mouse[button] = pressed;
                (pressed ? s_MouseDown : s_MouseUp)[button] = true;
            }
        }

        // The current touches; at EndFrame ended or cancelled ones go and the rest become Stationary.
        public static void SetTouches(params Touch[] current)
        {
            s_Touches.Clear();
            s_Touches.AddRange(current);
        }

        // Called by the frame loop at the end of each frame.
        public static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            for (int i = 0; i < s_MouseDown.Length; i++)
            {
                s_MouseDown[i] = s_MouseUp[i] = false;
            }
            s_Touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < s_Touches.Count; i++)
            {
                var t = s_Touches[i];
                t.phase = TouchPhase.Stationary;
                t.deltaPosition = Vector2.zero;
                s_Touches[i] = t;
            }
        }
    }
}
