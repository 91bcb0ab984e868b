/*
 * Extends a menu option with inline choices shown directly on it. These are a first, a second and
 * an optional third option, the full InlineOptions list, the current selection, and an async
 * command that receives an object parameter. SelectDefault returns a task.
 */
using MvvmCross.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.ViewModels.Adapters;

namespace AppCore.ViewModels.Adapters
{
    public interface IMenuOptionInline : IMenuOption
    {
        InlineOptionSelection InlineSelection { get; set; }
        /// <summary>
        /// Reports whether InlineThirdOption is in use.
        /// </summary>
        bool HasThirdOption { get; }
        IMenuOption InlineFirstOption { get; }
        IMenuOption InlineSecondOption { get; }
        IMenuOption InlineThirdOption { get; }
        IList<IMenuOption> InlineOptions { get; }
        OptionSelection SelectedOptions { get; }
        IMvxAsyncCommand<object> InlineSelectionCommand { get; }
        Task SelectDefault();
    }
}
