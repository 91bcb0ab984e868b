/*
 * Wraps an UpsellGroup for binding, turning its items into BindableUpsellItem wrappers once at
 * construction and reading Title through from the group.
 */
using System.Collections.Generic;
using System.Linq;
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    public class BindableUpsellGroup : MvxNotifyPropertyChanged
    {
        private readonly UpsellGroup _upsellGroup;

        public BindableUpsellGroup(UpsellGroup upsellGroup)
        {
            _upsellGroup = upsellGroup;
            // A null group or a null item list gives an empty list; ToList takes a snapshot, so
            // items added to the group later are not seen here.
            Items = upsellGroup is null || upsellGroup.Items is null
                ? new List<BindableUpsellItem>()
                : upsellGroup.Items.Select(item=> new BindableUpsellItem(item)).ToList();
        }

        public IList<BindableUpsellItem> Items { get; private set; }

        public string Title 
        { 
            get 
            {
                return _upsellGroup.Title;
            }
        }
    }
}
