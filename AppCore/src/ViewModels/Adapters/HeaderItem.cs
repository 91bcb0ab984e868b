/*
 * Immutable header for a list section. It is either filled from a menu option group's description,
 * selection limits and option count, or built from a plain title with everything else left false
 * or null.
 */
using AppCore.Extensions;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
	public class HeaderItem : IHeaderItem
	{
        public string Title { get; }

        public bool Required { get; }

        public int? MinSelects { get; }

        public int? MaxSelects { get; }

        public int? OptionCount { get; }

        public bool DisplayInstructions { get; }

        public bool SubtitleVisible { get; }

        public string ExplanationText { get; }

        public HeaderItem(IMenuOptionGroup optionGroup)
        {
            Title = optionGroup.Description;
            Required = optionGroup.IsRequired();
            MinSelects = optionGroup.MinSelects;
            MaxSelects = optionGroup.MaxSelects;
            // Reads Options.Count, so the group's option list must be non-null.
            OptionCount = optionGroup.Options.Count;
            // Instructions are shown only for groups that do not support choice quantities.
            DisplayInstructions = !optionGroup.SupportsChoiceQuantities;
            SubtitleVisible = true;
            ExplanationText = optionGroup.ExplanationText;
        }

        public HeaderItem(string title, bool subtitleVisible = true)
        {
            Title = title;
            Required = false;
            DisplayInstructions = false;
            SubtitleVisible = subtitleVisible;
        }
    }
}
