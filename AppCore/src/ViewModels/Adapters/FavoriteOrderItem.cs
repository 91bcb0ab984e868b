/*
 * A section row carrying one Fave entity, exposed as Favorite, with change notification when it is
 * replaced.
 */
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
	public class FavoriteOrderItem : SectionItem
	{
		private Fave _fave;

		public Fave Favorite
		{
			get { return _fave; }
			set { SetProperty (ref _fave, value); }
		}
	}
}
