/*
 * Wraps a value with a Selected flag that raises PropertyChanged for bindings, plus a
 * ParentCommand that ObservableSingleSelectCollection sets so it runs that collection's command
 * with this wrapper.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using MvvmCross.Commands;

namespace AppCore.Data.Entities
{
    public class SelectableObject<T> : INotifyPropertyChanged
    {
        private bool _selected;

        public SelectableObject(T item) { Object = item; }

        public T Object { get; private set; }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // The event fires on every set, even when the value does not change;
                // CallerMemberName supplies "Selected".
                _selected = value;
                NotifyPropertyChanged();
            }
        }

	    public event PropertyChangedEventHandler PropertyChanged;

	    void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
		    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public ICommand ParentCommand { get; set; }
	}
}
