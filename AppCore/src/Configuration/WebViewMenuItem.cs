/*
 * A menu entry that carries a URL alongside its text and icon; it is always visible, whatever the
 * user or store.
 */
using AppCore.Data.Entities;
using AppCore.Data.Repositories;

namespace AppCore.Configuration
{
	public class WebViewMenuItem : IMenuItem
	{
		public string Text { get; private set; }

		public string Url { get; private set; }

		public string IconPath { get; private set; }

		public WebViewMenuItem (string text, string iconPath, string url)
		{
			Text = text;
			Url = url;
			IconPath = iconPath;
		}

		public bool IsVisible(User user, IKeyValueStore keyValueStore)
		{
			return true;
		}
	}
}
