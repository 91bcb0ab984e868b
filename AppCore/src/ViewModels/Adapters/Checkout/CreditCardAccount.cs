/*
 * Plain data holder for the amount, card details, billing fields and save flag of a credit card
 * payment; it raises no change notification.
 */
namespace AppCore.ViewModels.Adapters.Checkout
{
	public class CreditCardAccount
	{
		public decimal Amount { get; set; }

		public string CardNumber { get; set; }

		public string CVV { get; set; }

		public int ExpiryMonth { get; set; }

		public int ExpiryYear { get; set; }

		public string ZipCode { get; set; }

		public string BillingCountry { get; set; }

		public bool SaveOnFile { get; set; }

		public long BillingSchemeId { get; set; }

	}
}
