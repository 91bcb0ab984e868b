/*
 * Shows one nested sub menu taken from the app configuration. Prepare stores the title and menu
 * id. Initialize then searches the main and home menu items together for the SubMenuItem with that
 * id, and that item's children become the list the base class filters for visibility. If no sub
 * menu matches, the view model closes itself and skips base initialization.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppCore.Configuration;
using AppCore.Data.Repositories;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Annotations;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace AppCore.ViewModels
{
    [DoesNotRequireLoading]
    public class SubMenuViewModel : MenuViewModelBase, IMvxViewModel<SubMenuViewModel.NavigationParameters>
    {
        private NavigationParameters _parameters;
        /// <summary>
        /// The list starts empty so that AllMenuItems is never null if MenuItems is read before
        /// Initialize finds the sub menu.
        /// </summary>
        private IEnumerable<IMenuItem> _menuItems = Enumerable.Empty<IMenuItem>();

        public SubMenuViewModel
        (
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IKeyValueStore keyValueStore
        )
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine, keyValueStore)
        {

        }

        public override async Task Initialize()
        {
            Title = _parameters.Title;

            // Union also drops items that compare equal under the default equality comparer.
            var allMenuItems = Configuration.MainMenuItems.Union(Configuration.HomeMenuItems).ToList();

            var subMenu = getSubMenu(_parameters.MenuId, allMenuItems);
            
            if (subMenu == null)
            {
                // Returning here skips base.Initialize, so a missing menu id ends initialization
                // at this point.
                await NavigationService.Close(this);
                return;
            }

            _menuItems = subMenu.MenuItems;
            UpdateVisibleMenuItems();

            await base.Initialize();
        }

        protected override IEnumerable<IMenuItem> AllMenuItems => _menuItems;

        public string Title { get; private set; }

        /// <summary>
        /// Searches level by level: every SubMenuItem at the current level is checked, then all
        /// their children are flattened into the next level. For example, if sub menu "b" sits
        /// inside sub menu "a", the first pass finds only "a", and the second pass searches a's
        /// children and returns "b". SingleOrDefault throws if two sub menus on the same level
        /// share the id. An empty level returns null.
        /// </summary>
        private SubMenuItem getSubMenu(string menuId, IList<IMenuItem> items)
        {
            if (items == null || !items.Any())
                return null;

            // ReSharper disable once PossibleMultipleEnumeration
            var subMenus = items.OfType<SubMenuItem>().ToList();

            // ReSharper disable once PossibleMultipleEnumeration
            return subMenus.SingleOrDefault(item => item.Id == menuId)
                   ?? getSubMenu(menuId, subMenus.SelectMany(menu => menu.MenuItems).ToList());
        }

        /// <summary>
        /// MvvmCross calls Prepare before Initialize, so _parameters is set by the time Initialize
        /// reads it.
        /// </summary>
        public void Prepare(NavigationParameters parameter) => _parameters = parameter;

        public class NavigationParameters
        {
            public string MenuId { get; set; }
            public string Title { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(string title, string menuId)
            {
                MenuId = menuId;
                Title = title;
            }
        }
    }
}
