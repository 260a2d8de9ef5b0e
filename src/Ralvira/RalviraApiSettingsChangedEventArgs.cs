using System.Security.Cryptography.X509Certificates;
using System;

namespace Ralvira
{
    /// <summary>
    /// This class defines all of the data that will be acossiated with ana RalviraApiSettingsChangedEventArgs obect
    /// </summary>
    public class RalviraApiSettingsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Describes a single changed setting. Settings points back to the instance that raised the
        /// event and may be null when built with the shorter constructors.
        /// </summary>
        private string _settingName;
        private object _settingValue;
        private RalviraApiSettings _settings;

        /// <summary>
        /// Gets or sets the name of the setting
        /// </summary>
        public virtual string SettingName
        {
            get { return _settingName; }
            set { _settingName = value; }
        }

        /// <summary>
        /// Gets or sets the value of the setting name
        /// </summary>
        public virtual object SettingValue
        {
            get { return _settingValue; }
            set { _settingValue = value; }
        }

        /// <summary>
        /// Gets or sets the settings object
        /// </summary>
        public RalviraApiSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        /// <summary>
        /// Construct a new RalviraApiSettingsChangedEventArgs object
        /// </summary>
        public RalviraApiSettingsChangedEventArgs() : this(null, null, null) { }

        /// <summary>
        /// Construct a new RalviraApiSettingsChangedEventArgs object
        /// </summary>
        /// <param name="settingName">The name of the setting item that was changed</param>
        /// <param name="settingValue">The value of the settings item that was changed</param>
        public RalviraApiSettingsChangedEventArgs(string settingName, object settingValue) : this(settingName, settingValue, null) { }
        /// <summary>
        /// Construct a new RalviraApiSettingsChangedEventArgs object
        /// </summary>
        /// <param name="settingName">The name of the setting that was changed</param>
        /// <param name="settingValue">The value of the setting that was changed</param>
        /// <param name="settings">This is the RalviraApiSettings that was charged for containing the chagned setting.</param>
        public RalviraApiSettingsChangedEventArgs(string settingName, object settingValue, RalviraApiSettings settings)
        {
            // Assigns through the virtual properties, so a subclass override runs during
            // construction, before the subclass constructor body.
            SettingName = settingName;
            SettingValue = settingValue;
            Settings = settings;
        }
    }
}
