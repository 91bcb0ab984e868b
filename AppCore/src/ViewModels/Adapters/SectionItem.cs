/*
 * Base row for sectioned lists, holding a normal command, a delete command, edit state and two
 * hint texts. ActiveCommand picks the delete command while editing and the normal one otherwise.
 * Each of its three inputs raises ActiveCommand's change, so a view bound only to ActiveCommand
 * follows both the mode and the commands.
 */
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace AppCore.ViewModels.Adapters
{
    public class SectionItem : MvxNotifyPropertyChanged
    {
        private ICommand _command = null;
        private ICommand _deleteCommand = null;
        private string _adaHint = string.Empty;
        private string _editModeAdaHint = string.Empty;
        private bool _isEditing;

        public ICommand Command
        {
            get { return _command; }
            set
            {
                _ = SetProperty(ref _command, value);
                // Raised even when SetProperty found no change, so ActiveCommand is announced on
                // every assignment.
                _ = RaisePropertyChanged(() => ActiveCommand);
            }
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            set
            {
                _ = SetProperty(ref _deleteCommand, value);
                _ = RaisePropertyChanged(() => ActiveCommand);
            }
        }

        public ICommand ActiveCommand
        {
            get
            {
                // For example, with IsEditing true and DeleteCommand null, the active command is
                // null even if Command is set.
                return IsEditing ? DeleteCommand : Command;
            }
        }

        public bool IsEditing
        {
            get
            {
                return _isEditing;
            }
            set
            {
                _ = SetProperty(ref _isEditing, value);
                _ = RaisePropertyChanged(() => ActiveCommand);
            }
        }

        public string AdaHint
        {
            get { return _adaHint; }
            set { SetProperty(ref _adaHint, value); }
        }

        public string EditModeAdaHint
        {
            get { return _editModeAdaHint; }
            set { SetProperty(ref _editModeAdaHint, value); }
        }
    }
}
