// Stand-in for the Unity engine's input, cursor, screen and application state, and the Input
// System's keyboard. The host presses keys for one frame with Input.PressKey.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, Insert, Home, End, PageUp, PageDown,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);

        /// <summary>Host side: the key counts as pressed during the next frame.</summary>
        public static void PressKey(KeyCode key) => Down.Add(key);

        internal static void EndFrame() => Down.Clear();
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here; the engine's screen size is read-only and follows the window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum SystemLanguage { Chinese, English, Unknown, ChineseSimplified, ChineseTraditional }

    public static class Application
    {
        /// <summary>Read from the current UI culture.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                if (culture.TwoLetterISOLanguageName == "en") return SystemLanguage.English;
                // Languages other than English and Chinese give Unknown here, where the engine
                // names them.
                if (culture.TwoLetterISOLanguageName != "zh") return SystemLanguage.Unknown;
                if (culture.Name == "zh") return SystemLanguage.Chinese;
                bool traditional = culture.Name.Contains("Hant") || culture.Name is "zh-TW" or "zh-HK" or "zh-MO";
                return traditional ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
            }
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        /// <summary>
        /// Only M is modelled; the Input System keyboard has every key.
        /// </summary>
        public Controls.KeyControl mKey { get; } = new Controls.KeyControl(KeyCode.M);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        private readonly KeyCode key;
        public KeyControl(KeyCode key) { this.key = key; }
        public bool wasPressedThisFrame => Input.GetKeyDown(key);
    }
}
