using AppCore;

namespace AppCore
{
    /// <summary>
    /// Use this class to read and save telephone preferences.
    /// </summary>
    public class PreferenceService : IPreferenceService
    {
        /// <inheritdoc />
        public bool Get(string key, bool defaultValue = false) => Xamarin.Essentials.Preferences.Get(key, defaultValue);

        /// <inheritdoc />
        public void Set(string key, bool value) => Xamarin.Essentials.Preferences.Set(key, value);
    }

}
