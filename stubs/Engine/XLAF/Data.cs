// Replacement for the XLAF framework's stored settings, language strings and audio (a device
// stand-in that prints what it would play).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace XLAF.Public
{
    /// <summary>Values per settings name, kept as JSON files in the data folder.</summary>
    public static class MgrData
    {
        public const string appSettingsName = "AppSettings";
        public const string sysSettingsName = "SysSettings";
        private static readonly Dictionary<string, JObject> cache = new Dictionary<string, JObject>();

        private static string Dir
        {
            get
            {
                return Environment.GetEnvironmentVariable("GAME_DATA_DIR")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".knightspk");
            }
        }

        internal static void Reset() { cache.Clear(); }

        private static JObject Get(string settingsName)
        {
            if (!cache.TryGetValue(settingsName, out var data))
            {
                var file = Path.Combine(Dir, settingsName + ".json");
                data = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
                cache[settingsName] = data;
            }
            return data;
        }

        private static T Read<T>(string settingsName, string key, T defValue)
        {
            var token = Get(settingsName)[key];
            return token == null ? defValue : token.ToObject<T>();
        }

        public static int GetInt(string settingsName, string key, int defValue) { return Read(settingsName, key, defValue); }
        public static string GetString(string settingsName, string key, string defValue) { return Read(settingsName, key, defValue); }
        public static bool GetBool(string settingsName, string key, bool defValue) { return Read(settingsName, key, defValue); }

        public static void Set(string settingsName, string key, object value)
        {
            var data = Get(settingsName);
            data[key] = JToken.FromObject(value);
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Path.Combine(Dir, settingsName + ".json"), data.ToString());
        }
    }

    public class XLAFDataManagerImpl
    {
        public static bool systemMusic
        {
            get { return MgrData.GetBool(MgrData.sysSettingsName, "XLAF.systemMusic", true); }
            set { MgrData.Set(MgrData.sysSettingsName, "XLAF.systemMusic", value); }
        }

        public static bool systemSound
        {
            get { return MgrData.GetBool(MgrData.sysSettingsName, "XLAF.systemSound", true); }
            set { MgrData.Set(MgrData.sysSettingsName, "XLAF.systemSound", value); }
        }
    }

    public static class MgrMultiLanguage
    {
        private static Dictionary<string, string> strings = new Dictionary<string, string>();
        private static string current = "";

        public static void Init()
        {
            current = MgrData.GetString(MgrData.sysSettingsName, "XLAF.language", "en_us");
            Load();
        }

        private static void Load()
        {
            var asset = Resources.Load<TextAsset>("Language/" + current);
            strings = asset == null ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text);
        }

        public static string GetCurrentLanguage() { return current; }

        /// <summary>Reloads the strings and re-labels the open scene and popups.</summary>
        public static void SwitchLanguage(string language)
        {
            current = language;
            MgrData.Set(MgrData.sysSettingsName, "XLAF.language", language);
            Load();
            var scene = MgrScene.GetCurrentScene();
            if (scene != null) Player.Guard(scene.UpdateLanguage);
            foreach (var popup in MgrPopup.Shown) Player.Guard(popup.UpdateLanguage);
        }

        public static string GetString(string key, params object[] args)
        {
            return strings.TryGetValue(key, out var text) ? string.Format(text, args) : key;
        }
    }

    /// <summary>Device stand-in: prints what it would play, and obeys the music and sound switches.</summary>
    public static class MgrAudio
    {
        public static void PreloadAudio(string name) { }

        public static void PlaySound(string name, float volume = 1f)
        {
            if (XLAFDataManagerImpl.systemSound) Console.WriteLine("MgrAudio: sound " + name);
        }

        public static void StopSound() { Console.WriteLine("MgrAudio: stop sounds"); }

        public static void PlayMusic(string name, float volume, float fadeTime, bool loop)
        {
            if (XLAFDataManagerImpl.systemMusic) Console.WriteLine("MgrAudio: music " + name);
        }

        public static void StopMusic(float fadeTime) { Console.WriteLine("MgrAudio: music stopped"); }
    }
}
