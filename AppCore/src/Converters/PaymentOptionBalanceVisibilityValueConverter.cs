/*
 * Shows a payment option's balance only when Balance.Success is true. A value that is not a
 * balance, a null Balance, or a Success that is null or false all collapse it.
 */
using System.Globalization;
using AppCore.ViewModels.Adapters.Checkout;
using MvvmCross.UI;

namespace AppCore.Converters
{
	public class PaymentOptionBalanceVisibilityValueConverter : VisibilityValueConverterBase
	    {
		    protected override MvxVisibility Convert(object value, object parameter, CultureInfo culture)
		    {
			    return IsATrueValue((value as IPaymentOptionBalance)?.Balance?.Success, parameter, false) ?
				    MvxVisibility.Visible : MvxVisibility.Collapsed;
		    }
	    }
}
