/*
 * A menu entry that carries a list of image file names alongside its text and icon. It is visible
 * for every user and store. The list is stored as passed, with no check for null.
 */
using System.Collections.Generic;
using AppCore.Data.Entities;
using AppCore.Data.Repositories;

namespace AppCore.Configuration
{
	public class ImageFlipperMenuItem : IMenuItem
	{
		public string Text { get; private set; }

		public IList<string> ImageFileNames { get; private set; }

		public string IconPath { get; private set; }

		public ImageFlipperMenuItem(string text, string iconPath, IList<string> imageFileNames)
		{
			Text = text;
			ImageFileNames = imageFileNames;
			IconPath = iconPath;
		}

		public bool IsVisible(User user, IKeyValueStore keyValueStore)
		{
			return true;
		}
	}
}
