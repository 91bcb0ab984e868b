/*
 * Shows a checklist of filter names and returns the edited list to its caller. Because navigation
 * parameters travel as strings, the NavigationParameters constructor flattens the caller's options
 * into two pipe-joined strings: all names, and selected names. Initialize splits them back into
 * FilterOption objects sorted by name. Toggle and reset commands change those objects in place,
 * and ContinueCommand returns that same collection as the result.
 */
using AppCore.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Services;
using AppCore.Configuration;
using AppCore.Logging;

namespace AppCore.ViewModels.Vendor
{
    public class LocationFilterViewModel : ViewModelBase, IReturn<IReadOnlyCollection<FilterOption>>, IMvxViewModel<LocationFilterViewModel.NavigationParameters>
    {
        /// <summary>
        /// Separator for both parameter strings. A filter name that contains a pipe would be split
        /// into two options.
        /// </summary>
        private const string OPTION_DIVIDER = "|";

        private NavigationParameters _parameters;

        private IReadOnlyCollection<FilterOption> _filterOptions;

        public LocationFilterViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine)
            : base(messenger,
                   basketService,
                   configuration,
                   userService,
                   logger,
                   analyticsEngine)
        {
        }

        public override Task Initialize()
        {
            InitSubViewModel(_parameters);

            var seperator = OPTION_DIVIDER.ToCharArray();

            // Names are trimmed and blanks are dropped, so an empty SelectedOptions string gives
            // no selections rather than one empty name.
            var selectedFilters = _parameters.SelectedOptions.Split(seperator)
                                                             .Select(filterName => filterName.Trim())
                                                             .Where(filterName => !string.IsNullOrEmpty(filterName))
                                                             .ToList();

            // Example: FilterOptions " Pizza|Burgers||" with SelectedOptions "Burgers" splits to "
            // Pizza", "Burgers", "", "". Trimming and dropping blanks leaves Pizza and Burgers,
            // and sorting gives Burgers (selected) then Pizza (not selected). Duplicate names are
            // kept as separate options, and matching against the selected names is case-sensitive.
            FilterOptions = _parameters.FilterOptions.Split(seperator)
                                                    .Select(filterName => filterName.Trim())
                                                    .Where(filterName => !string.IsNullOrEmpty(filterName))
                                                    .ToList()
                                                    .OrderBy(filterName => filterName)
                                                    .Select(filterName => new FilterOption(filterName, selectedFilters.Contains(filterName)))
                                                    .ToList();

            InitResultSuccess();

            return base.Initialize();
        }

        public void Prepare(NavigationParameters parameter) => _parameters = parameter;

        public IReadOnlyCollection<FilterOption> FilterOptions
        {
            get
            {
                return _filterOptions;
            }

            set
            {
                _filterOptions = value;

                RaisePropertyChanged(() => FilterOptions);
            }
        }

        /// <summary>
        /// A new command is built on every read. It flips the FilterOption object itself, and the
        /// change reaches the result because ContinueCommand returns these same objects.
        /// </summary>
        public IMvxCommand<FilterOption> ToggleOptionCommand => new MvxAsyncCommand<FilterOption>((FilterOption option) =>
        {
            option.ToggleSelected();

            return Task.CompletedTask;
        });

        /// <summary>
        /// Returns the current collection, including any toggles, as the IReturn result.
        /// </summary>
        public ICommand ContinueCommand => new MvxAsyncCommand(() => ReturnResult(_filterOptions));

        /// <summary>
        /// Reset here means every option becomes selected, not cleared. PropertyChanged is raised
        /// by hand because the items are changed directly rather than through the setter, and a
        /// screen-reader announcement follows.
        /// </summary>
        public ICommand ResetFilterCommand => new MvxCommand(() => 
        {
            foreach (var filterOption in FilterOptions)
            {
                filterOption.IsSelected = true;
            }

            RaisePropertyChanged(() => FilterOptions);

            AccessibilityManager.Announcement(Language.GetText("LocationFilter_FullResetText"), 100);
        });

        public class NavigationParameters : SubViewModelParametersBase
        {
            public string FilterOptions { get; set; }

            public string SelectedOptions { get; set; }

            public NavigationParameters()
            {
            }

            /// <summary>
            /// Builds the two pipe-joined strings from live FilterOption objects, and Initialize
            /// reverses this. Example: options A (selected) and B give FilterOptions "A|B" and
            /// SelectedOptions "A". With nothing selected, SelectedOptions is an empty string.
            /// </summary>
            public NavigationParameters(IEnumerable<FilterOption> filterOptions)
            {
                FilterOptions = string.Join(OPTION_DIVIDER, filterOptions.Select(option => option.Name));
                SelectedOptions = string.Join(OPTION_DIVIDER, filterOptions.Where(option => option.IsSelected)
                                                                           .Select(option => option.Name));
            }
        }
    }
}
