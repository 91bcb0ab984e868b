/*
 * A menu entry that opens RecentOrdersViewModel through StandardMenuItem and is visible only when
 * a non-null User is passed, so guests never see it.
 */
using AppCore.Data.Entities;
using AppCore.Data.Repositories;
using AppCore.ViewModels.User;

namespace AppCore.Configuration
{
    public class RecentOrdersMenuItem : StandardMenuItem
    {
        public RecentOrdersMenuItem(string text, string iconPath) : base (text, iconPath, typeof(RecentOrdersViewModel))
        {
        }

        public override bool IsVisible(User user, IKeyValueStore keyValueStore)
        {
            return null != user;
        }
    }
}
