/*
 * A section row holding one selectable delivery address, whose delete command follows the address
 * wrapper assigned to it.
 */
using MibeRex.Entities;
using AppCore.Data.Entities;

namespace AppCore.ViewModels.Adapters
{
    public class ObservableSingleSelectAddressItem : SectionItem
    {
        private SelectableObject<DeliveryAddress> _address;
        public SelectableObject<DeliveryAddress> Address
        {
            get { return _address; }
            set
            {
                SetProperty(ref _address, value);
                // A null address clears DeleteCommand, and through SectionItem this also refreshes
                // ActiveCommand.
                DeleteCommand = value?.ParentCommand;
            }
        }
    }
}
