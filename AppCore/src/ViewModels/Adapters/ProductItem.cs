/*
 * A section row carrying one basket product and notifying bindings when a different product is
 * assigned.
 */
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
	public class ProductItem : SectionItem
	{
		private BasketProduct _basketProduct;

		public BasketProduct BasketProduct
		{
			get { return _basketProduct; }
			set { SetProperty (ref _basketProduct, value); }
		}
	}
}
