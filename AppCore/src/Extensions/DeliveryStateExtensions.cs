/*
 * Tells whether a delivery state belongs to the entity's set of undeliverable states.
 */
using System.Linq;
using MibeRex.Entities;

namespace AppCore.Extensions
{
	public static class DeliveryStateExtensions
	{
		public static bool IsUndeliverable(this DeliveryState state) => DeliveryState.UndeliverableStates.Any(s => s == state);
	}
}
