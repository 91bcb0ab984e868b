/*
 * Plain data holder for a gift card payment: amount, billing scheme, card number and pin, save
 * flag, and a balance that stays null until assigned.
 */
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters.Checkout
{
	public class GiftCardAccount
	{
		public decimal Amount { get; set; }

		public long BillingSchemeId { get; set; }

		public string Description { get; set; }

		public string CardNumber { get; set; }

		public string Pin { get; set; }

		public BillingBalance Balance { get; set; } = null;

		public bool SaveOnFile { get; set; }
	}
}
