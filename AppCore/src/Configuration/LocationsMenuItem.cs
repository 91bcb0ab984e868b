/*
 * Holds a menu entry's label, icon path and order mode, each set once by the constructor, for code
 * that reads them through IMenuItem.
 */
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using MibeRex.Entities;
using User = AppCore.Data.Entities.User;

namespace AppCore.Configuration
{
	/// <summary>
	/// Opens locations for the given order mode; always visible.
	/// </summary>
	public class LocationsMenuItem : IMenuItem
	{
		public string Text { get; private set; }
		public OrderMode OrderMode { get; private set; }
		public string IconPath { get; private set; }

        /// <summary>
        /// The parameter order is text, icon path, mode, which differs from the property order, so
        /// callers must pass the icon path second.
        /// </summary>
        public LocationsMenuItem(string text, string iconPath, OrderMode mode)
		{
			Text = text;
            OrderMode = mode;
			IconPath = iconPath;
		}

		public bool IsVisible(User user, IKeyValueStore keyValueStore)
		{
			return true;
		}
	}
}
