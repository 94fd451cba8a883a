// Stand-in for the engine's Input: keys, mouse buttons, the mouse position and the wheel, as the start's
// commands set them (a key is held for one frame, or from Hold to Release); there is no touch screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand = 309, LeftCommand = 310,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> holding = new HashSet<KeyCode>();
        static int pressedFrame = -1;
        static int releasedFrame = -1;
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];

        // Holds a key (or a mouse button) for the current frame: down now, up in the next frame.
        public static void Press(KeyCode key)
        {
            Sync();
            held.Add(key);
            down.Add(key);
            pressedFrame = Time.frameCount;
        }

        // Holds a key (or a mouse button) from the current frame until Release: a drag.
        public static void Hold(KeyCode key)
        {
            Press(key);
            holding.Add(key);
        }

        // Lets go of a held key: it is up in the next frame.
        public static void Release(KeyCode key)
        {
            Sync();
            holding.Remove(key);
            pressedFrame = Time.frameCount;
        }

        // Sets an axis (such as "Mouse ScrollWheel") for the current frame.
        public static void SetAxis(string name, float value)
        {
            axes[name] = value;
            pressedFrame = Time.frameCount;
        }

        static HashSet<KeyCode> Sync()
        {
            if (pressedFrame >= 0 && Time.frameCount > pressedFrame)
            {
                up.Clear();
                up.UnionWith(held);
                up.ExceptWith(holding);
                held.IntersectWith(holding);
                down.Clear();
                axes.Clear();
                releasedFrame = Time.frameCount;
                pressedFrame = -1;
            }
            else if (releasedFrame >= 0 && Time.frameCount > releasedFrame)
            {
                up.Clear();
                releasedFrame = -1;
            }
            return held;
        }

        public static bool GetKey(KeyCode key) => Sync().Contains(key);
        public static bool GetKeyDown(KeyCode key) { Sync(); return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { Sync(); return up.Contains(key); }
        public static bool GetKey(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKey(k);
        public static bool GetKeyDown(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKeyDown(k);
        public static bool GetKeyUp(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKeyUp(k);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static bool GetButton(string name) => name == "Submit" ? GetKey(KeyCode.Return) : name == "Fire1" && GetKey(KeyCode.Mouse0);

        public static float GetAxis(string name)
        {
            Sync();
            return axes.TryGetValue(name, out float v) ? v : 0f;
        }

    }
}
