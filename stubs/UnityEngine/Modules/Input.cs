// Stand-in for Unity's legacy Input (touches, keys, axes), Touch, TouchPhase and KeyCode: reads what UnityStub.UserInput feeds each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only some of Unity's key codes are defined here, with Unity's numbers; other keys can't
        /// be named or fed.
        /// </summary>
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        static Touch[] touchList = new Touch[0];
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), heldBefore = new HashSet<KeyCode>();
        static Dictionary<string, float> axes = new Dictionary<string, float>();

        // With multi-touch off only the first finger is reported, as on a device.
        public static bool multiTouchEnabled { get; set; } = true;

        public static Touch[] touches => multiTouchEnabled || touchList.Length < 2 ? (Touch[])touchList.Clone() : new[] { touchList[0] };
        public static int touchCount => multiTouchEnabled ? touchList.Length : System.Math.Min(1, touchList.Length);

        public static Touch GetTouch(int index) => touches[index];

        public static bool GetKey(KeyCode key) => held.Contains(key);

        /// <summary>
        /// An axis that was not fed this frame reads 0 here, where Unity throws ArgumentException
        /// for a name missing from the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;

        // This frame's input (UnityStub.UserInput calls it before the frame's updates).
        internal static void Feed(Touch[] frameTouches, HashSet<KeyCode> frameKeys, Dictionary<string, float> frameAxes)
        {
            touchList = frameTouches;
            heldBefore = held;
            held = frameKeys;
            axes = frameAxes;
        }

        internal static void Clear()
        {
            Feed(new Touch[0], new HashSet<KeyCode>(), new Dictionary<string, float>());
            heldBefore = new HashSet<KeyCode>();
            multiTouchEnabled = true;
        }
    }
}
