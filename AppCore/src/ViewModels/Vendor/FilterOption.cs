/*
 * A named filter choice that announces changes to IsSelected to bound views. Name cannot change
 * after construction, and the one-argument constructor starts unselected.
 */
using MvvmCross.ViewModels;
using System.Linq.Expressions;

namespace AppCore.ViewModels.Vendor
{
    public class FilterOption : MvxNotifyPropertyChanged
    {

        public FilterOption(string name, bool selected)
        {
            Name = name;
            IsSelected = selected;
        }

        public FilterOption(string name)
        {
            Name = name;
            IsSelected = false;
        }

        bool _isSelected;

        public string Name { get; private set; }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Notification is raised on every assignment, even when the value is unchanged.
                // ToggleSelected goes through this setter, so its flips are announced too.
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public void ToggleSelected()
        {
            IsSelected = !IsSelected;
        }
    }
}
