/*
 * Picks how locations are shown, on a map or in a list. Map is 0, so default(LocationViewType) is
 * Map.
 */
using System.Collections.Generic;
using MvvmCross.Commands;
using MvvmCross.Plugin.Location;
using MibeRex.Entities;
using AppCore.Services;
using Humanizer;
using AppCore.Extensions;
using AppCore.Data.Entities;

namespace AppCore.ViewModels.Vendor
{
    public enum LocationViewType
    {
        Map,
        List
    }
}
