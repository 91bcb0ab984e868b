/*
 * Declares state and operations for option groups. SetOptionGroups loads groups, optionally with
 * already selected basket choices and a parent group id. Toggle and edit calls change selections
 * through a view model, and GetSelectedOptions and ValidateOptions read and check them. It raises
 * property change notifications, so bindings can track the group lists and the count of valid
 * required groups.
 */
using AppCore.ViewModels.Adapters;
using System.Collections.Generic;
using System.Threading.Tasks;
using MibeRex.Entities;
using System.Linq;
using AppCore.Data.Entities;
using System.ComponentModel;

namespace AppCore.Services
{
    public interface IOptionGroupManager : INotifyPropertyChanged
    {
        IList<IMenuOptionGroup> OptionGroups { get; }

        IList<IMenuOptionGroup> RequiredOptionGroups { get; }

        int ValidRequiredGroupsCount { get; }

        Task ToggleOption(IMenuOption option, OptionGroupViewModelBase viewModel);

        Task EditOption(IMenuOption option, OptionGroupViewModelBase viewModel);

        void ToggleSubOption(IMenuOption parentOption, OptionSelection result);

        /// <summary>
        /// Option selection is allowed by default; the other optional arguments default to null.
        /// </summary>
        Task SetOptionGroups(IList<OptionGroup> optionGroups
            , OptionGroupViewModelBase viewModel
            , IList<BasketChoice> selectedChoices = null
            , bool allowOptionSelection = true
            , long? parentOptionGroupId = null);

        OptionSelection GetSelectedOptions(long? parentOptionId = null);

        CommandValidationResult ValidateOptions(bool requiredOnly = false);

        Task ToggleOptionGroup(IMenuOptionGroup optionGroup, OptionGroupViewModelBase viewModel);

        IList<IMenuOptionGroup> BuildOptionGroups(ILookup<string, IMenuOption> options);

        void ProcessAutoContinueOptions(OptionSelection result, IMenuOption option, OptionGroupViewModelBase viewModel);
    }
}
