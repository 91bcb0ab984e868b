/*
 * Converts a basket to its friendly time description through the basket's
 * GetFriendlyTimeDescription extension, passing the converter's language binder.
 */
using System;
using System.Globalization;
using AppCore.ViewModels.Adapters;
using AppCore.Data.Entities;
using AppCore.Extensions;
using MvvmCross;
using MvvmCross.Localization;
using MibeRex.Entities;

namespace AppCore.Converters
{
    public class BasketFriendlyTimeDescriptionValueConverter : LanguageValueConverterBase<Basket, string>
    {
        public BasketFriendlyTimeDescriptionValueConverter(IMvxLanguageBinder languageBinder) : base(languageBinder)
        {
        }

        /// <summary>
        /// A null basket yields an empty string, and a parameter that is not a Restaurant is passed
        /// on as null.
        /// </summary>
        protected override string Convert(Basket value, Type targetType, object parameter, CultureInfo culture) => (value == null) 
            ? string.Empty 
            : value.GetFriendlyTimeDescription(Language, parameter as Restaurant);
    }
}
