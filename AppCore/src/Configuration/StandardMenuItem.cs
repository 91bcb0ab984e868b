/*
 * A base menu entry that pairs text and an icon with the view model Type to open. IsVisible
 * returns true unless a subclass overrides it, as FavoritesMenuItem and RecentOrdersMenuItem do.
 */
using System;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;

namespace AppCore.Configuration
{
	public class StandardMenuItem : IMenuItem
	{
		public Type ViewModelType { get; private set; }
	
		public string Text { get; private set; }

		public string IconPath { get; private set; }

		public StandardMenuItem(string text, string iconPath, Type viewModelType)
		{
			Text = text;
			ViewModelType = viewModelType;
			IconPath = iconPath;
		}

		public virtual bool IsVisible(User user, IKeyValueStore keyValueStore)
		{
			return true;
		}
	}
}
