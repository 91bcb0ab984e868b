/*
 * A section row that holds one delivery address and notifies bindings when it is replaced.
 */
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
	public class DeliveryAddressItem : SectionItem
	{
		private DeliveryAddress _address;

		public DeliveryAddress Address
		{
			get { return _address; }
			set { SetProperty (ref _address, value); }
		}
	}
}
