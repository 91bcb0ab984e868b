/*
 * Shared tap handling for HeaderListAdapter and CategoryListAdapter: both route a row click to the
 * helper, which passes the row's bound item to the adapter's item click command.
 */
using System;
using System.Windows.Input;
using MvvmCross.Platforms.Android.Binding.Views;

namespace AppCoreUI.Droid.Adapters
{
    /// <summary>A tap on a row runs the adapter's item click command with the row's item.</summary>
    static class ListAdapterItemClick
    {
        public static void Execute(ICommand command, object sender)
        {
            // A sender that isn't an MvxListItemView yields a null item; CanExecute still decides
            // whether the command runs with it, and a null command does nothing.
            var item = (sender as MvxListItemView)?.DataContext;
            if (command != null && command.CanExecute(item))
                command.Execute(item);
        }
    }

    public partial class HeaderListAdapter
    {
        void ViewClicked(object sender, EventArgs e) => ListAdapterItemClick.Execute(_itemClickCommand, sender);
    }

    public partial class CategoryListAdapter
    {
        void ViewClicked(object sender, EventArgs e) => ListAdapterItemClick.Execute(_itemClickCommand, sender);
    }
}
