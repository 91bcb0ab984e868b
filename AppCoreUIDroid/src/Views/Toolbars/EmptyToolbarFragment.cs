/*
 * Supplies the empty extended toolbar layout as this fragment's LayoutId.
 */
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views.Toolbars
{
	public class EmptyToolbarFragment : OloFragmentBase
	{
		protected override int LayoutId => Resource.Layout.EmptyExtendedToolbar;
	}
}
