/*
 * Describes a group of menu options together with its selection rules: a mandatory flag, min and
 * max selects, and, for groups that support choice quantities, aggregate and per-choice quantity
 * bounds, all nullable. Options is settable so the list can be replaced, while SelectedOptions is
 * read-only. SelectionStyle names the two selection controls.
 */
using System.Collections.Generic;
using System.ComponentModel;
using MvvmCross.ViewModels;
using MibeRex.Entities;
using AppCore.Configuration;

namespace AppCore.ViewModels.Adapters
{
    public interface IMenuOptionGroup : IMvxNotifyPropertyChanged, INotifyPropertyChanged, INotifyPropertyChanging
    {
        long Id { get; }
        string Description { get; }
        bool Mandatory { get; }
        int? MinSelects { get; }
        int? MaxSelects { get; }
        bool SupportsChoiceQuantities { get; }
        int? MinAggregateQuantity { get; }
        int? MaxAggregateQuantity { get; }
        int? MinChoiceQuantity { get; }
        int? MaxChoiceQuantity { get; }
        bool HideChoiceCost { get; }
        string CostOverrideLabel { get; }
        IEnumerable<IMenuOption> SelectedOptions { get; }
        bool AutoContinue { get; }
        string ExplanationText { get; }
        bool HasExplanationText { get; }
        IList<IMenuOption> Options { get; set; }
        MetadataCollection Metadata { get; }

        bool IsRequired();
    }

    /// <summary>
    /// Multi and Single are aliases, so Multi equals CheckBox (0) and Single equals RadioButton
    /// (1). A switch that lists both names of a pair would have duplicate case labels and would not
    /// compile.
    /// </summary>
    public enum SelectionStyle
    {
        CheckBox = 0,
        RadioButton = 1,
        Multi = CheckBox, Single = RadioButton
    }
}
