// Stands in for UnityEngine.Input, Touch, TouchPhase and KeyCode: no key, button or touch is ever pressed.
namespace UnityEngine
{
    public enum KeyCode { None = 0, A = 97, H = 104, W = 119, RightArrow = 275, LeftArrow = 276 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; internal set; }
        public Vector2 position { get; internal set; }
        public Vector2 deltaPosition { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        /// <summary>
        /// Any axis name gives 0 here, even one that is not set up, unlike Unity, which throws an
        /// ArgumentException for an undefined axis.
        /// </summary>
        public static float GetAxis(string axisName) => 0;
    }
}
