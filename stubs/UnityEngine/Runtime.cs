// Stand-in for the Unity engine's runtime services (Input, KeyCode, Time, Application, Debug, WWW,
// WaitForSeconds): input is set by the host for each frame, time advances 1/60 s a frame, WWW reads
// file urls.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum KeyCode
    {
        Minus = 45, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53,
        Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Equals = 61, B = 98, E = 101, F = 102, G = 103,
        H = 104, I = 105, M = 109, Q = 113, R = 114, T = 116, Delete = 127,
    }

    public class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly bool[] buttonHeld = new bool[3], buttonDown = new bool[3], buttonUp = new bool[3];
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => buttonHeld[button];
        public static bool GetMouseButtonDown(int button) => buttonDown[button];
        public static bool GetMouseButtonUp(int button) => buttonUp[button];
        /// <summary>
        /// An axis never set gives 0 here, where Unity throws for an axis not defined in its input
        /// settings.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0;

        /// <summary>Host side: the key goes down (true) or up (false) in the next frame.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key))
            {
                down.Add(key);
            }
            else if (!pressed && held.Remove(key))
            {
                up.Add(key);
            }
        }

        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed != buttonHeld[button])
            {
                buttonHeld[button] = pressed;
                (pressed ? buttonDown : buttonUp)[button] = true;
            }
        }

        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            Array.Clear(buttonDown);
            Array.Clear(buttonUp);
        }

        internal static void Reset()
        {
            EndFrame();
            held.Clear();
            Array.Clear(buttonHeld);
            axes.Clear();
        }
    }

    public class Time
    {
        public static float deltaTime => 1f / 60f;
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            time += deltaTime;
            frameCount++;
        }
    }

    public class Application
    {
        public static string persistentDataPath
        {
            get
            {
                // Unlike Unity, which derives this folder from the platform and the player
                // settings, an environment variable that is set and not empty chooses it.
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                return string.IsNullOrEmpty(path) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TerrainPlanner") : path;
            }
        }
    }

    public class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Reads a file:// url at once; the coroutine that yields it resumes next frame. It
    /// holds no download to free, so Dispose does nothing.</summary>
    public class WWW : IDisposable
    {
        public void Dispose() { }

        public WWW(string url)
        {
            bytes = File.ReadAllBytes(new Uri(url).LocalPath);
        }

        public byte[] bytes { get; }
        public string text => System.Text.Encoding.UTF8.GetString(bytes);

        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2);
                tex.LoadImage(bytes);
                return tex;
            }
        }
    }
}
