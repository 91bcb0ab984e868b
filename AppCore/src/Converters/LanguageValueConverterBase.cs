/*
 * Two base classes, one generic and one untyped, that keep the language binder passed to their
 * constructor. Subclasses read it through the read-only Language property.
 */
using MvvmCross.Converters;
using MvvmCross.Localization;

namespace AppCore.Converters
{
	public abstract class LanguageValueConverterBase<From, To> : MvxValueConverter<From, To>
	{
		public IMvxLanguageBinder Language { get; }
		public LanguageValueConverterBase(IMvxLanguageBinder languageBinder)
		{
			Language = languageBinder;
		}
	}
	public abstract class LanguageValueConverterBase : MvxValueConverter
	{
		public IMvxLanguageBinder Language { get; }
		public LanguageValueConverterBase(IMvxLanguageBinder languageBinder)
		{
			Language = languageBinder;
		}
	}
}
