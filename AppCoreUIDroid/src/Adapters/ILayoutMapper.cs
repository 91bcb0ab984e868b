using System;
namespace AppCoreUI.Droid.Adapters
{
    /// <summary>
    /// Interface to be used in recyclerview adapters so they can all use the same MvxSpannableGridLayoutManager
    /// Subclasses should override GetItemViewType to return an appropriate value based on the positions
    /// </summary>
	[Obsolete("Use ICommandTemplateSelector instead", false)]
	public interface ILayoutMapper
    {
        /// <summary>
        /// The error flag is false, so callers only get a warning and still build.
        /// </summary>
        [Obsolete("Use ICommandTemplateSelector instead", false)]
		int LayoutForPosition(int position);
    }
}
