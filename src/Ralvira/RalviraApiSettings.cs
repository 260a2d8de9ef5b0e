using System;
using System.Configuration;

namespace Ralvira
{
    /// <summary>
    /// Provides the settings used to connect to the RALVIRA API
    /// </summary>
    public class RalviraApiSettings : IEquatable<RalviraApiSettings>
    {

        private bool _isDirty;
        private string _apiKey;
        private string _secretKey;

        // Default to Staging so misconfigured installs surface in test before prod.
        // Explicit selection still wins via RalviraSDKController.BuildApiSettings.
        private RalviraEnvironment _environment = RalviraEnvironment.Staging;
        private string _baseApiServiceUrl;
        /// <summary>
        /// The value is in milliseconds, so 10000 means 10 seconds.
        /// </summary>
        private int _apiTimeout = 10000;

        /// <summary>
        /// Gets whether or not this instance has dirty values.
        /// This property can be useful when determining whether or not you want to save the settings
        /// </summary>
        public virtual bool IsDirty => _isDirty;

        /// <summary>
        /// Gets or sets the API environment
        /// </summary>
        public RalviraEnvironment Environment
        {
            get { return _environment; }
            set
            {
                // A new environment drops the cached URL, so the next read resolves its own.
                if (_environment != value)
                    _baseApiServiceUrl = null;
                _environment = value;
            }
        }

        /// <summary>
        /// Gets or sets the API key to be used when connecting to the RALVIRA API.
        /// Note: Whenever setting this value the IsDirty flag is set to true.
        /// </summary>
        public virtual string ApiKey
        {
            get { return _apiKey; }
            set
            {
                // Only a real change marks the settings dirty and raises OnChanged.
                if (!string.Equals(_apiKey, value))
                {
                    _apiKey = value;
                    _isDirty = true;
                    FireChangedEvent("ApiKey", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the secret key to be used when connecting the RALVIRA API.
        /// Note: Whenever settings this value the IsDirty flag is set to true.
        /// </summary>
        public virtual string SecretKey
        {
            get { return _secretKey; }
            set
            {
                if (!string.Equals(_secretKey, value))
                {
                    _secretKey = value;
                    _isDirty = true;
                    FireChangedEvent("SecretKey", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the base api service url to be used when connecting to the server.
        /// Note: This value should be a url that does not end with a '/'
        /// </summary>
        public virtual string BaseApiServiceUrl
        {
            get
            {
                // The URL is resolved once per environment and cached until Environment changes.
                if (_baseApiServiceUrl == null)
                {
                    switch (Environment)
                    {
                        case RalviraEnvironment.Live:
                            _baseApiServiceUrl = "https://api.payments.example/api/Rest";
                            break;

                        case RalviraEnvironment.Development:
                            _baseApiServiceUrl = "https://dev.payments.example/api/Rest";
                            break;

                        case RalviraEnvironment.Custom:
                            // The Custom URL is trimmed of slashes and spaces and lowercased, so a
                            // missing app setting yields "".
                            _baseApiServiceUrl = (System.Configuration.ConfigurationManager.AppSettings["BaseApiServiceUrl"] ?? string.Empty).Trim('/', ' ').ToLower();
                            break;

                        default:
                            _baseApiServiceUrl = "https://staging.payments.example/api/Rest";
                            break;
                    }
                }
                return _baseApiServiceUrl;
            }
            set
            {
                // Assignments are ignored unless Environment is Custom. The setter cannot clear
                // the cached URL for other environments.
                if (Environment == RalviraEnvironment.Custom)
                {
                    if (!string.Equals(_baseApiServiceUrl, value))
                        _baseApiServiceUrl = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the timeout value (in milliseconds) for an api request.
        /// </summary>
        public virtual int ApiTimeout
        {
            get { return _apiTimeout; }
            set { _apiTimeout = value; }
        }

        /// <summary>
		/// empty constructor
		/// </summary>
		public RalviraApiSettings()
		{
		}

		/// <summary>
		/// Constructor for RalviraApiSettings
		/// </summary>
		public RalviraApiSettings(string apiKey, string secretKey)
		{
		    // Bypasses the setters, so no change event fires and IsDirty stays false.
		    _apiKey = apiKey;
		    _secretKey = secretKey;
		}
        
        /// <summary>
        /// Checks whether or not the RalviraApiSettings passed in inputs state is the same as the current RalviraApiSettings
        /// </summary>
        /// <returns>True if Both settings objects have the same values and false otherwise.</returns> 
        public virtual bool Equals(RalviraApiSettings other)
        {
            // Environment is not compared directly, only through the resolved BaseApiServiceUrl.
            if (other == null) return false;

            if (!string.Equals(ApiKey, other.ApiKey)) return false;
            if (!string.Equals(SecretKey, other.SecretKey)) return false;
            if (!string.Equals(BaseApiServiceUrl, other.BaseApiServiceUrl)) return false;
            if (ApiTimeout != other.ApiTimeout) return false;

            return true;
        }

        /// <summary>
        /// Fires a change event for the settings to let us know that the settings have been changed
        /// </summary>
        /// <param name="settingName">The name of the changed setting</param>
        /// <param name="settingValue">The new value of the setting</param>
        protected virtual void FireChangedEvent(string settingName, object settingValue)
        {
            // The handler is invoked synchronously on the thread that set the value.
            if (OnChanged != null)
                OnChanged(new RalviraApiSettingsChangedEventArgs(settingName, settingValue, this));
        }

        /// <summary>
        /// This is the change handler we are going to pass in to each api setting that will notify
        /// us that the settings have changed.
        /// </summary>
        /// <param name="args"></param>
        public delegate void RalviraApiSettingsChangedHandler(RalviraApiSettingsChangedEventArgs args);

        /// <summary>
        /// We will fire this event when the events have changed
        /// </summary>
        public event RalviraApiSettingsChangedHandler OnChanged;
    }
}
