/*
 * Configures MvvmCross JSON localization to load text from the AppResources/Text folder,
 * registering a single resource type, Language, backed by the file named language.
 */
using System.Collections.Generic;
using MvvmCross.Plugin.JsonLocalization;

namespace AppCore.Configuration
{
	public class TextProviderBuilder : MvxTextProviderBuilder
	{
		public TextProviderBuilder()
			: base("Olo", "AppResources/Text")
		{

		}

		protected override IDictionary<string, string> ResourceFiles
		{
			get
			{
				return new Dictionary<string, string>
				{
					{"Language", "language"}
				};
			}
		}
	}
}
