/*
 * Exposes an MvvmCross language binder for localized text lookup.
 */
using MvvmCross.Localization;

namespace AppCore
{
    public interface ILanguageProvider
    {
        IMvxLanguageBinder Language { get; }
    }
}
