/*
 * Reads and writes boolean preferences by key; reads default to false.
 */
namespace AppCore
{
    public interface IPreferenceService
    {
        bool Get(string key, bool defaultValue = false);
        void Set(string key, bool value);
    }
}
