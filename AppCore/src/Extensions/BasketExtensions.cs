/*
 * Supplies two basket helpers: the custom fields that apply to the basket's delivery mode, and the
 * total with the tip subtracted.
 */
using System.Collections.Generic;
using MibeRex.Entities;

namespace AppCore.Extensions
{
	public static class BasketExtensions
	{
		public static IEnumerable<CustomField> ApplicableCustomFields(this Basket basket)
		{
			// A null field list is replaced by an empty one, so the delivery-mode filter always
			// gets a sequence to work on.
			return (basket.CustomFields ?? new List<CustomField>()).ApplicableForDeliveryMode(basket.DeliveryMode);	
		}

		public static decimal TiplessTotal(this Basket basket)
		{
			// The `??` binds looser than `-`, so this is (Total - Tip) ?? 0. A basket with Total
			// 25.00 and Tip 4.00 gives 21.00, and a null basket gives 0.
			return basket?.Total - basket?.Tip ?? decimal.Zero;
		}
	}
}
