/*
 * Generic section data over any sequence of reference-type items, with visibility, a section
 * object, and index, predicate and identity lookups that satisfy ISectionData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.ViewModels;

namespace AppCore.ViewModels.Adapters
{
	public class SectionData<T> : MvxNotifyPropertyChanged, ISectionData where T : class
	{
		private bool _visible = true;
		private object _section;
		private IEnumerable<T> _items = Enumerable.Empty<T>();

		public bool Visible
		{
			get { return _visible; }
			set { SetProperty (ref _visible, value); }
		}

		public object Section
		{
			get { return _section; }
			set { SetProperty (ref _section, value); }
		}

		public IEnumerable<T> Items
		{
			get { return _items; }
			set { SetProperty (ref _items, value); }
		}

		public int ItemCount
		{
			// Count() enumerates Items, so a lazy sequence is re-run on every read, and GetItem by
			// index runs it twice.
			get { return Items == null ? 0 : Items.Count (); }
		}

		public object GetItemAt(int index) => GetItem(index);

		/// <summary>
		/// The class constraint on T lets a Func&lt;object, bool&gt; convert to Func&lt;T, bool&gt;
		/// by contravariance.
		/// </summary>
		public object GetItemWhere(Func<object, bool> where) => GetItem(where);

		public T GetItem(int index)
		{
			return (index < ItemCount) ? Items?.ElementAt(index) : null;
		}

		public T GetItem(Func<T, bool> where)
		{
			return Items?.ToList().FirstOrDefault(item => where.Invoke(item));
		}

		/// <summary>
		/// ToList copies the sequence on each call; an item that is not a T becomes null, and
		/// List.IndexOf then returns the position of the first null item or -1.
		/// </summary>
		public int? IndexOf(object item) => Items?.ToList().IndexOf(item as T);
	}
}
