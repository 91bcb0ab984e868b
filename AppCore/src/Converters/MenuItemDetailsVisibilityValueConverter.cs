/*
 * Decides whether a menu item's details are shown, based on calorie values, a sodium label image
 * and cost.
 */
using System;
using MvvmCross.Localization;
using MvvmCross.UI;
using MibeRex;
using MibeRex.Entities;
using AppCore.Extensions;
using MvvmCross.Converters;
using AppCore.ViewModels.Adapters;


namespace AppCore.Converters
{
	public class MenuItemDetailsVisibilityValueConverter : VisibilityValueConverter
	{
	  const string IgnorePriceKey = "ignoreprice";
	  const string ImageGroupName = "mobile-app";

	  protected override bool IsATrueValue(object value, object parameter, bool defaultValue)
	  {
		 // A parameter of "ignoreprice", in any case, drops the cost condition.
		 bool ignorePrice = (parameter as string)?.ToLowerInvariant() == IgnorePriceKey;

		 var menuOption = value as IMenuOption;
		 if (menuOption != null)
		 {
			// A hidden cost is replaced by 0.1M, which the cost != 0.1M test below then treats as
			// not shown.
			decimal cost = menuOption.HideCost ? 0.1M : menuOption.Cost;
			return IsATrueValue(menuOption, menuOption.SodiumMenuItemLabel, cost, ignorePrice);
		 }

		 var product = value as Product;
		 if (product != null)
			return IsATrueValue(product, product.SodiumMenuItemLabel, product.Cost, ignorePrice);

		 // Values that are neither an IMenuOption nor a Product use the base visibility logic.
		 return base.IsATrueValue(value, parameter, defaultValue);
	  }

	  private bool IsATrueValue(ICalorieItem calorieItem, MenuItemLabel sodiumLabel, decimal cost, bool ignorePrice)
	  {
	     // With ignorePrice, any calorie value or a sodium label image shows the details.
	     // Otherwise the details show when a sodium label exists, or when the cost is shown and
	     // there are no calorie values.
	     var hasSodiumLabel = !string.IsNullOrWhiteSpace(sodiumLabel?.Images.GetImageUrl(ImageGroupName));

		 if (ignorePrice)
			return (calorieItem.BaseCalories.HasValue || calorieItem.MaxCalories.HasValue) || hasSodiumLabel;

         return (cost != 0.1M && !calorieItem.BaseCalories.HasValue && !calorieItem.MaxCalories.HasValue) 
            || hasSodiumLabel;
		}
	}
}
