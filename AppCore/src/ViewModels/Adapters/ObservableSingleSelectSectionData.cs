/*
 * Section data for a list whose items sit in an ObservableSingleSelectCollection. It exposes
 * visibility, the section object, a count, and lookups by index, predicate or item through the
 * ISectionData members.
 */
using System;
using System.Linq;
using AppCore.Data.Entities;
using MvvmCross.ViewModels;

namespace AppCore.ViewModels.Adapters
{
    public class ObservableSingleSelectSectionData<T> : MvxNotifyPropertyChanged, ISectionData where T : class
    {
        private bool _visible = true;
        private object _section;
        private ObservableSingleSelectCollection<T> _items = new ObservableSingleSelectCollection<T>(Enumerable.Empty<T>(), null);

        public bool Visible
        {
            get { return _visible; }
            set { SetProperty(ref _visible, value); }
        }

        public object Section
        {
            get { return _section; }
            set { SetProperty(ref _section, value); }
        }

        public int ItemCount
        {
            get { return Items?.Count() ?? 0; }
        }

        public ObservableSingleSelectCollection<T> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public object GetItemAt(int index) => GetItem(index);
            
        /// <summary>
        /// Func is contravariant, so a predicate over object is accepted where one over
        /// SelectableObject&lt;T&gt; is expected.
        /// </summary>
        public object GetItemWhere(Func<object, bool> where) => GetItem(where);

        public SelectableObject<T> GetItem(int index)
        {
            // An index at or beyond ItemCount returns null; a negative index passes the check and
            // reaches ElementAt, which throws.
            return index < ItemCount ? Items?.ElementAt(index) : null;
        }

        public SelectableObject<T> GetItem(Func<SelectableObject<T>, bool> where)
        {
            return Items?.FirstOrDefault(item => where.Invoke(item));
        }

        /// <summary>
        /// The as cast turns an item of another type into null before the lookup, and a null Items
        /// gives a null result.
        /// </summary>
        public int? IndexOf(object item) => Items?.IndexOf(item as SelectableObject<T>);
    }
}
