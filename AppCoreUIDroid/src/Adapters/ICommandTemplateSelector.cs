/*
 * Template selector that also supplies a command for a given item.
 */
using System.Windows.Input;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;

namespace AppCoreUI.Droid.Adapters
{
	public interface ICommandTemplateSelector : IMvxTemplateSelector
    {
        ICommand GetItemCommand(object item);
    }
}
