/*
 * Wraps each item in a SelectableObject for binding and tracks one selected item. The constructor
 * selects the first item. SelectObject moves both the Selected flags and the stored selection.
 * RemoveObject passes the selection to a neighbour when the selected item is removed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Commands;

namespace AppCore.Data.Entities
{
    public class ObservableSingleSelectCollection<T> : ObservableCollection<SelectableObject<T>> where T : class
    {
        private T _selectedObject;

        public ObservableSingleSelectCollection(IEnumerable<T> enumerable, ICommand command)
        {
            foreach (var item in enumerable)
            {
                var selectableItem = new SelectableObject<T>(item);
                Add(selectableItem);
                // The lambda captures this iteration's wrapper, so each ParentCommand runs the
                // shared command with its own SelectableObject rather than the bare item.
                selectableItem.ParentCommand = new MvxCommand(() => command.Execute(selectableItem));
            }

            if (Items.Count == 0)
                return;

            Items[0].Selected = true;
            _selectedObject = Items[0].Object;
        }

        public void SelectObject(T selectedObject)
        {
            foreach (var item in Items)
            {
                // Matching uses Equals; if nothing matches, every item ends unselected while the
                // stored selection keeps its old value.
                item.Selected = item.Object.Equals(selectedObject);
                if (item.Selected)
                    _selectedObject = item.Object;
            }
        }

        public void RemoveObject(T removableObject)
        {
            // The lookup uses reference equality, unlike SelectObject.
            var removableItem = Items.FirstOrDefault(x => x.Object == removableObject);
            if (removableItem == null)
                return;

            var index = Items.IndexOf(removableItem);
            Remove(removableItem);

            if (!Items.Any())
            {
                _selectedObject = default(T);
            }
            else if (_selectedObject == removableObject)
            {
                // Example: with A, B and C and C selected, removing C leaves index 2 past the end,
                // so it drops to 1 and B is selected; removing a selected A selects B at index 0.
                if (index >= Items.Count)
                    index--;

                SelectObject(Items.ElementAt(index).Object);
            }
        }

        public T GetSelectedObject()
        {
            return _selectedObject;
        }
    }
}
