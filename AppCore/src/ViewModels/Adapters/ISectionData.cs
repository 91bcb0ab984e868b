/*
 * Lets a list view read one section of items by index or by predicate without knowing the item
 * types. It also implements INotifyPropertyChanged, so views can watch properties such as Visible.
 */
using System;
using System.ComponentModel;


namespace AppCore.ViewModels.Adapters
{
    public delegate void OnTabSelectedDelegate(int tabIndex);
    public delegate bool ShouldReturnDelegate(int? id);

    public interface ISectionData : INotifyPropertyChanged
    {
        bool Visible { get; set; }
        object Section { get; set; }

        int ItemCount { get; }

        object GetItemAt(int index);
        object GetItemWhere(Func<object, bool> where);
        /// <summary>
        /// Returns an int?, so a missing item can be reported as null instead of a sentinel such as
        /// -1.
        /// </summary>
        int? IndexOf(object item);
    }
}
