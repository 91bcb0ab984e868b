/*
 * A menu entry shown to guests (a null user) and to users whose AuthenticationProvider matches the
 * provider string below.
 */
using AppCore.Data.Entities;
using AppCore.Data.Repositories;

namespace AppCore.Configuration
{
	public class LevelUpPayMenuItem : IMenuItem
	{
		public string Text { get; private set; }

		public string IconPath { get; private set; }

		public LevelUpPayMenuItem(string text, string iconPath)
		{
			Text = text;
			IconPath = iconPath;
		}

		public bool IsVisible(User user, IKeyValueStore keyValueStore)
		{
			// String == is ordinal and case-sensitive, so the same value in any other casing hides
			// the entry.
			return user == null || user.AuthenticationProvider == "levelup";
		}
	}
}
