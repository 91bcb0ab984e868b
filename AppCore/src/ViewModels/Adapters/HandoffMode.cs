using AppCore.Extensions;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
	/// <summary>
	/// When adding a new DeliveryMode, make sure to update
	/// the enum extension in AppCore.Extensions.DeliveryModeExtensions
	/// </summary>
	public class HandoffMode
	{
		public DeliveryMode Mode { get; private set; }
		public string Label { get; private set; }

		public HandoffMode(DeliveryMode mode, Restaurant restaurant)
		{
			Mode = mode;

			// Label is computed once here. Later changes to the restaurant do not update it.
			Label = mode.GetFriendlyDescription(restaurant);
		}
	}
}
