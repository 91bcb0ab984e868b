/*
 * Chooses how a restaurant list or a menu option group is laid out, based on the display style
 * text in its metadata. Every missing or unrecognised value falls back to List, and matching is
 * case-insensitive, so "GRID" gives Grid. Option groups also use List whenever they support choice
 * quantities, and they are the only case that can yield GridTextOnly.
 */
using System;
using AppCore.Configuration;
using AppCore.ViewModels.Adapters;
using MibeRex.Entities;

namespace AppCore.Extensions
{
    public static class MetadataExtension
    {
        public static DisplayStyle GetDisplayStyle(this Restaurant restaurant)
        {
            if (restaurant?.Metadata == null)
                return DisplayStyle.List;

            var metadata = new MetadataCollection(restaurant.Metadata);
            if (metadata.DisplayStyle == null)
                return DisplayStyle.List;

            return metadata.DisplayStyle.ToLower() == "grid" ? DisplayStyle.Grid : DisplayStyle.List;
        }

        public static DisplayStyle GetDisplayStyle(this IMenuOptionGroup optionGroup)
        {
            if (optionGroup?.Metadata == null || optionGroup.Metadata.Count == 0 || optionGroup.SupportsChoiceQuantities)
                return DisplayStyle.List;

            var displayStyle = optionGroup.Metadata.DisplayStyle?.ToLower();
            switch (displayStyle)
            {
                case "grid": return DisplayStyle.Grid;
                case "gridtextonly": return DisplayStyle.GridTextOnly;
                default: return DisplayStyle.List;
            }
        }
    }
}
