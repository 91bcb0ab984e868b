/*
 * Carries a menu entry's label, icon path and order mode from its constructor; Text and IconPath
 * are get-only, so nothing else can change them.
 */
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using MibeRex.Entities;
using User = AppCore.Data.Entities.User;

namespace AppCore.Configuration
{
	/// <summary>
	/// Menu entry that starts an order in the stored mode.
	/// </summary>
	public class StartOrderMenuItem : IMenuItem
	{
		public string Text { get; }
		public OrderMode OrderMode { get; private set; }
		public string IconPath { get; }

        public StartOrderMenuItem(string text, string iconPath, OrderMode mode)
		{
			Text = text;
            OrderMode = mode;
			IconPath = iconPath;
		}

		/// <summary>
		/// Both arguments are ignored, so no user or stored setting hides this entry.
		/// </summary>
		public bool IsVisible(User user, IKeyValueStore keyValueStore)
		{
			return true;
		}
	}
}
