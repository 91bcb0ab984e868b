/*
 * Describes a menu entry with icon and text, visible per user and stored values.
 */
using AppCore.Data.Entities;
using AppCore.Data.Repositories;

namespace AppCore.Configuration
{
    public interface IMenuItem
    {
        string IconPath { get; }

        string Text { get; }

        bool IsVisible(User user, IKeyValueStore keyValueStore);
    }
}
