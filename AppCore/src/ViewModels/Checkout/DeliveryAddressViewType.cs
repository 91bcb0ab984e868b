/*
 * Chooses between entering a new delivery address and picking a saved one. NewAddress is 0, so
 * default(DeliveryAddressViewType) is NewAddress.
 */
using AppCore.Configuration;
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using Humanizer;
using MibeRex.Entities;
using AppCore.Services;
using AppCore.Extensions;
using AppCore.Data.Entities;

namespace AppCore.ViewModels.Checkout
{
    public enum DeliveryAddressViewType
    {
        NewAddress,
        SavedAddresses
    }
}
