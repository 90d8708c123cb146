// Stand-in for Unity's platform services (UnityEngine.Application, SystemLanguage, Screen, Time, Input,
// PlayerPrefs, Debug, Social). The device is a portrait phone; the system language comes from the
// process culture (LANG); the mouse is fed by the example; PlayerPrefs live in a JSON file in the
// working directory; there is no leaderboard service (no player is signed in).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum SystemLanguage { English, French, Italian, Portuguese, Spanish, Russian, ChineseSimplified, ChineseTraditional, German, Japanese, Unknown }

    public static class Application
    {
        public static int targetFrameRate;

        public static SystemLanguage systemLanguage
        {
            get {
                var culture = CultureInfo.CurrentUICulture;
                switch (culture.TwoLetterISOLanguageName) {
                    case "en": return SystemLanguage.English;
                    case "fr": return SystemLanguage.French;
                    case "it": return SystemLanguage.Italian;
                    case "pt": return SystemLanguage.Portuguese;
                    case "es": return SystemLanguage.Spanish;
                    case "ru": return SystemLanguage.Russian;
                    case "de": return SystemLanguage.German;
                    case "ja": return SystemLanguage.Japanese;
                    case "zh": return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    default: return SystemLanguage.Unknown;
                }
            }
        }
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
    }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    /// <summary>
    /// One pointer: the example sets mousePosition and mouseHeld; a press counts as down for the
    /// first frame it is held.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool mouseHeld;
        static bool heldLastFrame, down;

        internal static void NextFrame()
        {
            down = mouseHeld && !heldLastFrame;
            heldLastFrame = mouseHeld;
        }

        public static bool GetMouseButton(int button) => mouseHeld;
        public static bool GetMouseButtonDown(int button) => down;
    }

    public static class PlayerPrefs
    {
        const string file = "PlayerPrefs.json";
        static Dictionary<string, string> values;

        static Dictionary<string, string> Values =>
            values ??= File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? int.Parse(v) : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;
        public static void DeleteAll() => Values.Clear();
        public static void Save() => File.WriteAllText(file, JsonSerializer.Serialize(Values));
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Social
    {
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log($"[Social] ReportScore {score} to {board}: no player signed in");
            callback(false);
        }

        public static void ShowLeaderboardUI() => Debug.Log("[Social] ShowLeaderboardUI: leaderboard unavailable, no player signed in");
    }
}
