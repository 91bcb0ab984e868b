/*
 * Combines thirteen ConfigChanges flags into one value. It is declared const, so it can be passed
 * as an attribute argument, such as an activity's ConfigurationChanges.
 */
using Android.Content.PM;

namespace AppCoreUI.Droid
{
    public static class PlatformUtils
    {
        public const ConfigChanges AllConfigChanges =
			ConfigChanges.Mcc |
			ConfigChanges.Mnc |
			ConfigChanges.Locale |
            ConfigChanges.Touchscreen |
            ConfigChanges.Keyboard |
            ConfigChanges.KeyboardHidden |
            ConfigChanges.Navigation |
            ConfigChanges.ScreenLayout |
            ConfigChanges.FontScale |
            ConfigChanges.UiMode |
            ConfigChanges.Orientation |
            ConfigChanges.ScreenSize |
            ConfigChanges.SmallestScreenSize; 
    }
}
