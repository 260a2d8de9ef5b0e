using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VeltaLix.Properties
{
    /// <summary>
    /// The program's saved on/off settings, kept as "key=value" lines in a text file in the
    /// user's application data folder.
    /// </summary>
    internal sealed partial class Settings
    {
        private static string SettingsFile =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VeltaLix", "settings.txt");

        /// <summary>
        /// The saved settings; empty when nothing was saved. Lines that aren't "key=true" or
        /// "key=false" are passed over.
        /// </summary>
        public static Dictionary<string, bool> GetSavedSettings()
        {
            var settings = new Dictionary<string, bool>();
            if (!File.Exists(SettingsFile))
                return settings;
            foreach (var line in File.ReadAllLines(SettingsFile))
            {
                var parts = line.Split('=', 2);
                if (parts.Length == 2 && bool.TryParse(parts[1].Trim(), out bool value))
                    settings[parts[0].Trim()] = value;
            }
            return settings;
        }

        public static void SaveSetting(string key, bool value)
        {
            var settings = GetSavedSettings();
            settings[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            File.WriteAllLines(SettingsFile, settings.Select(s => $"{s.Key}={s.Value}"));
        }
    }
}
