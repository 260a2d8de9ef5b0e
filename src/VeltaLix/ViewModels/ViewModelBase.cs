using System.Collections.Generic;
using System.ComponentModel;
using VeltaLix.Properties;

namespace VeltaLix.ViewModels
{
    /// <summary>
    /// Base of the view models. debugMode and paymentsOnly come from the saved settings and are
    /// shared by every view model; setting paymentsOnly saves it.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        private static Dictionary<string, bool> _savedSettings;
        private static Dictionary<string, bool> SavedSettings => _savedSettings ?? (_savedSettings = Settings.GetSavedSettings());

        public event PropertyChangedEventHandler PropertyChanged;

        public bool debugMode => SavedSettings.TryGetValue("debugMode", out bool on) && on;

        public bool paymentsOnly
        {
            get { return SavedSettings.TryGetValue("paymentsOnly", out bool on) && on; }
            set
            {
                SavedSettings["paymentsOnly"] = value;
                Settings.SaveSetting("paymentsOnly", value);
                RaisePropertyChanged("paymentsOnly");
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
