/*
 * A menu entry that groups child IMenuItem entries under one text and icon; the entry itself is
 * always visible.
 */
using System;
using System.Collections.Generic;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;

namespace AppCore.Configuration
{
	public class SubMenuItem : IMenuItem
	{
		public string Text { get; private set; }

		public IEnumerable<IMenuItem> MenuItems { get; private set; }
		
		public string IconPath { get; private set; }
		
		internal string Id { get; private set; }

		public SubMenuItem(string text, string iconPath, IEnumerable<IMenuItem> menuItems)
		{
			Text = text;
			MenuItems = menuItems;
			IconPath = iconPath;
			// Each instance gets a fresh Guid, so two submenus with identical text still have
			// distinct Ids.
			Id = Guid.NewGuid().ToString();
		}

		public bool IsVisible(User user, IKeyValueStore keyValueStore)
		{
			return true;
		}
	}
}
