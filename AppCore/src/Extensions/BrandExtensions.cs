/*
 * Turns a brand's configured delivery and time mode entries into plain lists of mode values for
 * callers that offer choices. Delivery modes that count as multi-delivery are folded into at most
 * one entry at the end of the list.
 */
using System.Collections.Generic;
using System.Linq;
using MibeRex.Entities;

namespace AppCore.Extensions
{
	public static class BrandExtensions
	{
		private const int SingleModeCount = 1;

		public static IList<DeliveryMode> GetDeliveryModes(this Brand brand)
		{
			// Non-multi modes keep their configured order. Any multi-delivery entry is appended
			// after them, whatever its original position.
			var supportedModes = brand.DeliveryModes.Select(info => info.Type)
				.Where(mode => !mode.InMultiDelivery())
				.ToList();

			var multiModes = brand.DeliveryModes.Select(info => info.Type)
				.Where(mode => mode.InMultiDelivery());

			if (!multiModes.IsNullOrEmpty())
			{
				// With exactly one multi mode, that mode is kept as it is. With two or more, they
				// collapse into one synthetic "multidelivery" mode. For example, [pickup,
				// delivery, dispatch] becomes [pickup, multidelivery], while [pickup, delivery]
				// stays [pickup, delivery].
				supportedModes.Add(multiModes.Count() == SingleModeCount ? multiModes.First() : "multidelivery".ToEntityType<DeliveryMode>());
			}

			return supportedModes;
		}

		public static IList<TimeMode> GetTimeModes(this Brand brand)
		{
			return brand.TimeModes.Select(info => info.Type).ToList();
		}
	}
}
