/*
 * Base view model for option-picking screens. It hands option state and validation to an injected
 * option group manager and re-raises that manager's change notifications as its own bindable
 * properties. Once SetOptionGroups runs, each screen registers its manager in the shared
 * StateManager.OptionGroupManagerCache under ParentOptionId, and the toggle and edit commands
 * record the chosen option on that entry. Entries form a chain, where an entry's selected option
 * Id is the key of the next, deeper entry. ProcessAutoContinue walks that chain back toward the
 * top and removes the entries it visits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MibeRex.Entities;

namespace AppCore
{
    public abstract class OptionGroupViewModelBase : ViewModelBase
    {
        private readonly IOptionGroupManager _optionGroupManager;
        private readonly ISearchService _searchService;
        /// <summary>
        /// This is the cache entry the screen added under ParentOptionId. It stays null until
        /// SetOptionGroups has run, so toggles made earlier leave the cache untouched.
        /// </summary>
        private OptionGroupManagerCacheItem _ogmCacheItem;

        /// <summary>
        /// This must be implemented by the viewmodel as .Select()
        /// requires a non-null instance of the implemented class
        /// </summary>
        public abstract ICommand ContinueCommand { get; }

        protected OptionGroupViewModelBase(IMvxMessenger messenger,
                                           IBasketService basketService,
                                           IAppConfiguration configuration,
                                           IUserService userService,
                                           ISearchService searchService,
                                           ILogger logger,
                                           IAnalyticsDispatcher analyticsEngine,
                                           IOptionGroupManager optionGroupManager)
            : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            _optionGroupManager = optionGroupManager;
            // Removed again in OnDispose.
            _optionGroupManager.PropertyChanged += OptionGroupManagerPropertyChanged;
            _searchService = searchService;
        }

        public IList<IMenuOptionGroup> OptionGroups => _optionGroupManager.OptionGroups;
        public IList<IMenuOptionGroup> RequiredOptionGroups => _optionGroupManager.RequiredOptionGroups;

        public int ValidRequiredGroupsCount => _optionGroupManager.ValidRequiredGroupsCount;

        /// <summary>
        /// Compares counts only; with no required groups this is 0 == 0, so it is true.
        /// </summary>
        public bool AllRequiredGroupsValid => _optionGroupManager.ValidRequiredGroupsCount ==
                                              RequiredOptionGroups.Count;

        /// <summary>
        /// Key of this screen's cache entry and the parent Id passed to the manager when setting
        /// groups and reading selections.
        /// </summary>
        protected long ParentOptionId { get; set; }

        /// <summary>
        /// Provides the correct ICommand to set for a given ViewModel.
        /// E.g. set to OpenItemViewCommand() for a CategoryItemsViewModel (called from a menu page) or
        /// to AddUpsellToBasketThenInitializeViewModelCommand() for a ProductOptionsViewModel, which is
        /// a modal popup. Must be overriden since don't have control in ProductOptionsViewModel over whether the
        /// call is from a menu page or modal popup.
        /// </summary>                       
        public virtual System.Windows.Input.ICommand AutoContinueCommand { get; }

        /// <summary>
        /// Each read builds a new command. The cache entry is updated only after the manager's
        /// toggle completes.
        /// </summary>
        public ICommand ToggleOptionCommand =>
            new MvxAsyncCommand<IMenuOption>(async option =>
                                             {
                                                 await _optionGroupManager.ToggleOption(option, this);
                                                 //update cache selected option
                                                 UpdateSelectedOptionInOgmCache(option);
                                             });

        public ICommand EditOptionCommand =>
            new MvxAsyncCommand<IMenuOption>(async option =>
                                             {
                                                 await _optionGroupManager.EditOption(option, this);
                                                 //update cache selected option
                                                 UpdateSelectedOptionInOgmCache(option);
                                             });

        /// <summary>
        /// Records the chosen option on this screen's cache entry. If an option was already
        /// recorded, every deeper entry reached through it is removed first, because those levels
        /// belonged to the old choice. Example: with a current choice of 5 and entries {5: selected
        /// 9, 9: nothing selected}, it removes key 5, follows to 9, removes 9, finds no selection
        /// and stops, then stores the new option.
        /// </summary>
        private void UpdateSelectedOptionInOgmCache(IMenuOption option)
        {
            //add _ogmCacheItem.SelectedOption or replace it using the same key
            if (_ogmCacheItem == null)
                return;

            if (_ogmCacheItem.SelectedOption == null)
            {
                _ogmCacheItem.SelectedOption = option;
            }
            else
            {
                //need to remove all downstream options from cache too
                bool hasRefs = true;
                var ogmCache = StateManager.OptionGroupManagerCache;
                long nextId = _ogmCacheItem.SelectedOption.Id;
                while (hasRefs)
                {
                    // A missing key leaves cacheItem null and ends the walk. Every other pass
                    // removes an entry, so the walk ends even if the chain loops back. It also
                    // runs when the same option is chosen again.
                    if (ogmCache.TryGetValue(nextId, out OptionGroupManagerCacheItem cacheItem))
                        ogmCache.Remove(nextId);

                    if (cacheItem != null && cacheItem.SelectedOption != null)
                        nextId = cacheItem.SelectedOption.Id;
                    else
                        hasRefs = false;
                }

                _ogmCacheItem.SelectedOption = option;
            }
        }

        /// <summary>
        /// Unlike the toggle and edit commands, this one does not update the cache entry.
        /// </summary>
        public ICommand ChoiceQuantitiesOptionCommand =>
            new MvxAsyncCommand<IMenuOptionGroup>(async optionGroup =>
            {
                await _optionGroupManager.ToggleOptionGroup(optionGroup, this);
            });

        public long VendorId { get; set; }
        public long ProductId { get; set; }
        public int ProductQuantity { get; set; }
        public string ProductSpecialInstructions { get; set; }
        public string ProductRecipientName { get; set; }
        public long BasketProductId { get; set; }

        private IReadOnlyList<MenuItemLabelDisclaimer> _disclaimers;

        public IReadOnlyList<MenuItemLabelDisclaimer> Disclaimers
        {
            get { return _disclaimers; }
            protected set
            {
                _disclaimers = value;
                RaisePropertyChanged(() => Disclaimers);
                RaisePropertyChanged(() => HasDisclaimers);
            }
        }

        public bool HasDisclaimers => !Disclaimers.IsNullOrEmpty();

        /// <summary>
        /// The vendor is stored before the lookup. A null result from the search service leaves
        /// Disclaimers null, and entries whose Disclaimer is null are dropped. The setter raises
        /// both Disclaimers and HasDisclaimers.
        /// </summary>
        protected async Task Initialize(long vendorId)
        {
            VendorId = vendorId;
            var items = await _searchService.GetMenuItemLabelDisclaimers(VendorId);
            Disclaimers = items?.Where(d => d.Disclaimer != null).ToList();
        }

        protected OptionSelection GetSelectedOptions()
        {
            return _optionGroupManager.GetSelectedOptions(ParentOptionId);
        }

        /// <summary>
        /// Option selection used to add item to backet must not contain dummy options e.g. id -1, option group id -1
        /// </summary>
        /// <returns></returns>
        protected OptionSelection GetBasketReadySelectedOptions()
        {
            var selections = GetSelectedOptions();
            // Drops negative Ids and keeps Id 0, so Ids [-1, 3, 0] become [3, 0]. The Options list
            // is replaced on the object the manager returned.
            selections.Options = selections.Options.Where(o => o.Id >= 0).ToList();
            return selections;
        }

        protected CommandValidationResult ValidateSelections()
        {
            //set command so validation iterfaces can retrun control to user
            CurrentCommand = ContinueCommand;
            var validationResult = _optionGroupManager.ValidateOptions(false);

            // On failure, the result is wrapped with a callback that publishes the
            // command-finished message with OptionGroupError. A valid result from the manager is
            // returned as it is.
            if (!validationResult.IsValid)
            {
                // Stop spinner increasing by one for each error.
                return CommandValidationResult.Failure(validationResult,
                    _ => { PublishCommandFinishedMessage(OptionGroupManager.OptionGroupError); });
            }

            return validationResult;
        }

        protected void ToggleSubOption(IMenuOption parentOption, OptionSelection selection)
        {
            _optionGroupManager.ToggleSubOption(parentOption, selection);
        }

        /// <summary>
        /// Sets the option groups.
        /// </summary>        
        /// <param name="selectedChoices">If not null, the option groups will be preselected with these options.</param>
        /// <param name="allowOptionSelection">If set to <c>false</c>, option groups will not have their radio
        ///     and checkbox enabled which prevents the user to select any option.</param>
        protected async Task SetOptionGroups(IList<OptionGroup> optionGroups,
                                              IList<BasketChoice> selectedChoices = null,
                                              bool allowOptionSelection = true)
        {
            // The cache entry is built only after the manager has its groups, because its
            // AutoContinue flag is read from them.
            await _optionGroupManager.SetOptionGroups(optionGroups, this, selectedChoices, allowOptionSelection,
                ParentOptionId);

            //add to cache
            AddOptionGroupManagerToCache();
        }

        /// <summary>
        /// Creates the shared cache on first use and replaces any entry under ParentOptionId. The
        /// Remove is needed because Dictionary.Add throws on an existing key. The new entry starts
        /// with no selected option, so an earlier selection for this key is lost. AutoContinue is
        /// true only when every group auto-continues, and also when there are no groups, since All
        /// on an empty list is true.
        /// </summary>
        private void AddOptionGroupManagerToCache()
        {
            if (StateManager.OptionGroupManagerCache == null)
                StateManager.OptionGroupManagerCache = new System.Collections.Generic.Dictionary<long, OptionGroupManagerCacheItem>();

            var ogmCache = StateManager.OptionGroupManagerCache;

            if (ogmCache.ContainsKey(ParentOptionId))
                ogmCache.Remove(ParentOptionId);

            //if must not close, create item for the cache
            _ogmCacheItem = new OptionGroupManagerCacheItem
            {
                AutoContinue = _optionGroupManager.OptionGroups.All(optionGroup => optionGroup.AutoContinue),
                OptionGroupManager = _optionGroupManager
                //SelectedChoice is updated with ToggleOption
            };
            ogmCache.Add(ParentOptionId, _ogmCacheItem);
        }

        /// <summary>
        /// Matches property names as strings and ignores any other name. A ValidRequiredGroupsCount
        /// change also raises AllRequiredGroupsValid, which is derived from it.
        /// </summary>
        private async void OptionGroupManagerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "OptionGroups")
            {
                await RaisePropertyChanged(() => OptionGroups);
            }
            else if(e.PropertyName == "ValidRequiredGroupsCount")
            {
                await RaisePropertyChanged(() => ValidRequiredGroupsCount);
                await RaisePropertyChanged(() => AllRequiredGroupsValid);
            }
        }

        /// <summary>
        /// Walks the cache upward from optionId. At each step it finds the entry whose selected
        /// option Id equals the current key, gives that entry's manager the lower level's
        /// selections and its own selected option, removes the entry and moves to its key. It stops
        /// when the cache is empty or no such entry exists, then returns the selections of the last
        /// manager reached. With no cache it returns an empty selection.
        /// </summary>
        protected OptionSelection ProcessAutoContinue(long optionId)
        {
            IOptionGroupManager ogm = _optionGroupManager;
            IOptionGroupManager nextOgm = null;
            long nextOptionId = optionId;
            var ogmCache = StateManager.OptionGroupManagerCache;

            if (ogmCache == null)
                return new OptionSelection();

            // The starting option's own entry, if present, is removed before the walk.
            if (ogmCache.TryGetValue(nextOptionId, out OptionGroupManagerCacheItem cachedItem))
                ogmCache.Remove(nextOptionId);

            // Example: entries {0: manager A, selected 5; 5: manager B, selected 9}, called with 9
            // on manager C. B receives C's selections and option 9, and key 5 is removed. A
            // receives B's selections and option 5, and key 0 is removed. The cache is now empty,
            // so A's selections are returned.
            while (ogmCache.Any())
            {
                // Read from the current level before ogm moves up to the next one.
                var selectedOptions = ogm.GetSelectedOptions();
                var autoContinueItem =
                    ogmCache.FirstOrDefault(c => c.Value.SelectedOption?.Id == nextOptionId);

                if (autoContinueItem.Value != null)
                {
                    nextOgm = autoContinueItem.Value.OptionGroupManager;
                    nextOptionId = autoContinueItem.Key;
                    ogm = nextOgm;

                    nextOgm.ProcessAutoContinueOptions(selectedOptions,
                                                       autoContinueItem.Value.SelectedOption,
                                                       this);

                    ogmCache.Remove(autoContinueItem);
                }
                else
                {
                    break;
                }
            }

            return ogm.GetSelectedOptions();
        }

        #region Overrides of BaseViewModel

        /// <summary>
        /// Detaches the handler added in the constructor, so changes in the manager no longer reach
        /// this disposed view model.
        /// </summary>
        protected override void OnDispose()
        {
            if (_optionGroupManager != null)
                _optionGroupManager.PropertyChanged -= OptionGroupManagerPropertyChanged;

            base.OnDispose();
        }

        #endregion
    }
}
