// Stand-in for UnityEngine's Input (Unity can't run here): only what the project calls, fed by
// the Host's typed lines. There is no touch screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keyboard and pointer state of the current frame; pointer button N is key Mouse0 + N.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new(), down = new();
        private static readonly List<(KeyCode Key, bool Hold)> pending = new List<(KeyCode, bool)>();
        private static Vector3 pointerDelta;
        private static float scroll;
        internal static Vector3 pendingPointer;
        internal static float pendingScroll;

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return held.Contains(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return down.Contains(KeyCode.Mouse0 + button);
        }

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => 0;

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }

        /// <summary>
        /// "Mouse X"/"Mouse Y": pointer movement since the last frame times 0.1;
        /// "Mouse ScrollWheel": this frame's scroll.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return axisName switch
            {
                "Mouse X" => pointerDelta.x * 0.1f,
                "Mouse Y" => pointerDelta.y * 0.1f,
                "Mouse ScrollWheel" => scroll,
                _ => throw new ArgumentException("Input Axis " + axisName + " is not setup."),
            };
        }

        internal static void Queue(KeyCode key, bool hold)
        {
            pending.Add((key, hold));
        }

        /// <summary>
        /// Applies what the host queued; a second change to one key waits for the next frame.
        /// </summary>
        internal static void NextFrame()
        {
            down.Clear();
            var changed = new HashSet<KeyCode>();
            pending.RemoveAll(e => changed.Add(e.Key) && Apply(e.Key, e.Hold));
            (pointerDelta, mousePosition) = (pendingPointer - mousePosition, pendingPointer);
            (scroll, pendingScroll) = (pendingScroll, 0);
        }

        private static bool Apply(KeyCode key, bool hold)
        {
            if (!hold)
            {
                held.Remove(key);
            }
            else if (held.Add(key))
            {
                down.Add(key);
            }
            return true;
        }

        internal static void Reset()
        {
            held.Clear();
            pending.Clear();
            (mousePosition, pendingPointer, pendingScroll) = (Vector3.zero, Vector3.zero, 0);
            NextFrame();
        }
    }

    /// <summary>
    /// A finger on a touch screen (never reported here).
    /// </summary>
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
    }

    /// <summary>
    /// Keys, with Unity's values.
    /// </summary>
    public enum KeyCode
    {
        Escape = 27,
        Mouse0 = 323,
    }
}
