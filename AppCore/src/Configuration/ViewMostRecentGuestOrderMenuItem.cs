/*
 * A menu entry shown only to guests who have a most recent order stored in the key-value store.
 */
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using AppCore.Extensions;

namespace AppCore.Configuration
{
	public class ViewMostRecentGuestOrderMenuItem : IMenuItem
	{
		public string Text { get; private set; }
		public string IconPath { get; private set; }

		public ViewMostRecentGuestOrderMenuItem(string text, string iconPath)
		{
			Text = text;
			IconPath = iconPath;
		}

		public bool IsVisible(User user, IKeyValueStore keyValueStore)
		{
			// Because && short-circuits, the store is queried only when user is null, so a
			// non-null user never touches it.
			return null == user && null != keyValueStore.GetMostRecentOrder ();
        }
	}
}
