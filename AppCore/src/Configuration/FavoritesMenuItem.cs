/*
 * A menu entry that opens FavoritesViewModel through StandardMenuItem and is shown only when a
 * non-null User is passed in; the key-value store plays no part in the decision.
 */
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using AppCore.ViewModels.User;

namespace AppCore.Configuration
{
    public class FavoritesMenuItem : StandardMenuItem
    {
        public FavoritesMenuItem (string text, string iconPath)
            : base (text, iconPath, typeof (FavoritesViewModel))
        {
        }

        public override bool IsVisible(User user, IKeyValueStore keyValueStore)
        {
            return user != null;
        }
    }
}
