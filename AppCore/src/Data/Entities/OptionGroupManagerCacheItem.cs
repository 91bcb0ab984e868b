/*
 * Groups an option group manager with a selected menu option and an auto-continue flag.
 */
using AppCore.ViewModels.Adapters;
using AppCore.Services;

namespace AppCore.Data.Entities
{
    public class OptionGroupManagerCacheItem
    {
		public IOptionGroupManager OptionGroupManager { get; set; }

        public IMenuOption SelectedOption { get; set; }

        public bool AutoContinue { get; set; }
    }
}
