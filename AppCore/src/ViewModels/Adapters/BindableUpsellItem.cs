/*
 * Wraps an UpsellItem for binding: Id, name, cost, description and quantity limits read through to
 * the item, while Quantity is kept only in this wrapper, starts at 0 and announces each change.
 */
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.ViewModels.Adapters
{
    public class BindableUpsellItem : MvxNotifyPropertyChanged
    {
        private readonly UpsellItem _item;
        /// <summary>
        /// Never written back to the wrapped item; the selected quantity lives only here.
        /// </summary>
        private int _quantity = 0;

        public BindableUpsellItem(UpsellItem item)
        {
            _item = item;
        }

        public long Id 
        {
            get
            {
                return _item.Id;
            }
        }

        public string Name 
        {
            get
            {
                return _item.Name;
            }
        }

        public decimal Cost
        {
            get
            {
                return _item.Cost;
            }
        }
 
        public string ShortDescription
        {
            get
            {
                return _item.ShortDescription;
            }
        }

        public int MinQuantity
        {
            get
            {
                return _item.MinQuantity;
            }
        }

        public  int? MaxQuantity
        {
            get
            {
                return _item.MaxQuantity;
            }
        }

        public int Quantity
        {
            get
            {
                return _quantity;
            }
            set
            {
                // Stores any value as given, without clamping it to MinQuantity or MaxQuantity,
                // and raises the change on every set, even an unchanged one.
                _quantity = value;
                _ = RaisePropertyChanged(() => Quantity);
            }
        }
    }
}
