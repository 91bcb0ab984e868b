/*
 * Supplies the heading for a selection section: a title, whether a choice is required, optional
 * selection limits and option count, and flags for instructions and the subtitle.
 */
using AppCore.Configuration;

namespace AppCore.ViewModels.Adapters
{
    public interface IHeaderItem
    {
        string Title { get; }
        bool Required { get; }
        /// <summary>
        /// These are nullable, so a missing limit is kept distinct from zero.
        /// </summary>
        int? MinSelects { get; }
        int? MaxSelects { get; }
        int? OptionCount { get; }
        bool DisplayInstructions { get; }
        bool SubtitleVisible { get; }
        string ExplanationText { get; }
    }
}
