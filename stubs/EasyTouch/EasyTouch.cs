// Stand-in for EasyTouch (HedgehogTeam.EasyTouch): its gesture events, raised by the caller instead of by touch recognition; written from the callers in src/.
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    public class Gesture
    {
        public int fingerIndex;
        public Vector2 deltaPosition;
        public float deltaTime;
        public float deltaPinch;
        public GameObject pickedObject;

        // The object under the gesture, as set by whoever raised it.
        public GameObject GetCurrentPickedObject(bool isTwoFinger = false)
        {
            return pickedObject;
        }
    }

    public class EasyTouch : MonoBehaviour
    {
        public delegate void TouchStart2FingersHandler(Gesture gesture);
        public delegate void TouchUp2FingersHandler(Gesture gesture);
        public delegate void SwipeStartHandler(Gesture gesture);
        public delegate void SwipeHandler(Gesture gesture);
        public delegate void SwipeEndHandler(Gesture gesture);
        public delegate void PinchInHandler(Gesture gesture);
        public delegate void PinchOutHandler(Gesture gesture);

        public static event TouchStart2FingersHandler On_TouchStart2Fingers;
        public static event TouchUp2FingersHandler On_TouchUp2Fingers;
        public static event SwipeStartHandler On_SwipeStart;
        public static event SwipeHandler On_Swipe;
        public static event SwipeEndHandler On_SwipeEnd;
        public static event PinchInHandler On_PinchIn;
        public static event PinchOutHandler On_PinchOut;

        // Raise a gesture as the recogniser would (tests, example).
        public static void RaiseTouchStart2Fingers(Gesture g) { On_TouchStart2Fingers?.Invoke(g); }
        public static void RaiseTouchUp2Fingers(Gesture g) { On_TouchUp2Fingers?.Invoke(g); }
        public static void RaiseSwipeStart(Gesture g) { On_SwipeStart?.Invoke(g); }
        public static void RaiseSwipe(Gesture g) { On_Swipe?.Invoke(g); }
        public static void RaiseSwipeEnd(Gesture g) { On_SwipeEnd?.Invoke(g); }
        public static void RaisePinchIn(Gesture g) { On_PinchIn?.Invoke(g); }
        public static void RaisePinchOut(Gesture g) { On_PinchOut?.Invoke(g); }
    }
}
