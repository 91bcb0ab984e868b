/*
 * A menu entry shown to guests (a null user) and to users whose AuthenticationProvider matches the
 * provider string below.
 */
using AppCore.Data.Entities;
using AppCore.Data.Repositories;

namespace AppCore.Configuration
{
	public class LevelUpRewardsMenuItem : IMenuItem
	{
		public string Text { get; private set; }

		public string IconPath { get; private set; }

		public LevelUpRewardsMenuItem(string text, string iconPath)
		{
			Text = text;
			IconPath = iconPath;
		}

		public bool IsVisible(User user, IKeyValueStore keyValueStore)
		{
			// The match is exact and case-sensitive; a user with any other provider never sees
			// this entry.
			return user == null || user.AuthenticationProvider == "levelup";
		}
	}
}
