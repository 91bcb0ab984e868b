/*
 * A menu entry whose visibility is fixed when it is built, by the offers-inbox flag; the user and
 * store arguments are ignored.
 */
using AppCore.Data.Entities;
using AppCore.Data.Repositories;

namespace AppCore.Configuration
{
	public class OffersMenuItem : IMenuItem
	{
		/// <summary>
		/// Read on every IsVisible call and never changed after construction.
		/// </summary>
		private readonly bool _supportsOffersInbox;

		public string Text { get; }

		public string IconPath { get; }

		public OffersMenuItem(string text, string iconPath, bool supportsOffersInbox)
		{
			Text = text;
			IconPath = iconPath;
			_supportsOffersInbox = supportsOffersInbox;
		}

		public bool IsVisible(User user, IKeyValueStore keyValueStore)
		{
			return _supportsOffersInbox;
		}
	}
}
