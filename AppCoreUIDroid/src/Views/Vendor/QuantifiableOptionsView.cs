/*
 * Shows grouped menu options as a recycler list of sliders, with optional group headers and a last
 * footer item bound to the view model. The adapter is created once in OnCreate. OnViewCreated
 * attaches it and hooks its inflate and bind handlers, SetOptions fills it once loading completes,
 * and OnDestroyView unhooks the handlers. LayoutForPosition tells the adapter which layout each
 * position uses. Slider values reach the view model through SliderDraggedCommand, either step by
 * step while the slider has accessibility focus or when a touch drag ends.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using AppCore.Annotations;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Vendor;
using System.Collections.Generic;
using System.Linq;
using AppCoreUI.Droid.Adapters;
using AppCoreUI.Droid.Configuration;
using AppCore.ViewModels.Base;
using MvvmCross.Localization;
using System;
using Android.Views.Accessibility;
using Android.Graphics;
using AppCoreUI.DroidResources;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.Droid.Controls;
using Android.Widget;

namespace AppCoreUI.Droid.Views.Vendor
{
    [HideBasket]
    [Title("Options")]
    public class QuantifiableOptionsView : FragmentBase, ILayoutMapper
    {
        /// <summary>
        /// Layout of the last list item. LayoutForPosition and the bind handler use it to single
        /// out the footer, whose data is the view model rather than an option.
        /// </summary>
        private readonly int _footerLayoutId = Resource.Layout.Vendor_QuantifiableOptions_Footer;

        /// <summary>
        /// Theme accent read in OnActivityCreated and applied to the thumb and track of each
        /// inflated option slider.
        /// </summary>
        private Color _sliderColor;

        private MvxRecyclerView _optionsList;
        private SimpleRecyclerAdapter _adapter;

        /// <summary>
        /// Hides the base property with a typed view of it. It is null when the bound view model is
        /// another type.
        /// </summary>
        private new QuantifiableOptionsViewModel ViewModel => base.ViewModel as QuantifiableOptionsViewModel;
        protected override int LayoutId => Resource.Layout.Vendor_QuantifiableOptions;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Created once per fragment, so OnViewCreated reattaches the same adapter each time
            // the view is rebuilt.
            _adapter = new SimpleRecyclerAdapter(BindingContext, this);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            _sliderColor = Activity.GetThemeColor(Resource.Attribute.olo_color_body_accent);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            _optionsList = view.FindViewById<MvxRecyclerView>(Resource.Id.QuantifiableOptions);
            _optionsList.Adapter = _adapter;

            // Keeps a layout manager the layout may already supply. OnLoadingComplete later
            // replaces it with a new one in any case.
            if (_optionsList.GetLayoutManager() == null)
            {
                _optionsList.SetLayoutManager(new LinearLayoutManager(Activity));
            }
            
            // Handlers are added on each view creation and removed in OnDestroyView, so each stays
            // attached once per live view.
            _adapter.OnViewInflated += OnAdapterViewInflated;
            _adapter.OnViewDataBound += OnAdapterViewDataBound;

            AddFocusCommand(Resource.Id.Continue, ViewModel.FinishCommand);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            _adapter.OnViewInflated -= OnAdapterViewInflated;
            _adapter.OnViewDataBound -= OnAdapterViewDataBound;
        }

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();
            _optionsList.SetLayoutManager(new LinearLayoutManager(Activity));
            SetOptions();
        }

        private void OnAdapterViewInflated(object sender, SimpleRecyclerAdapter.ViewInflatedEventArgs e)
        {
            var seekBar = e.View.FindViewById<AdaSeekBar>(Resource.Id.OptionSlider);

            // Header and footer rows have no slider or use another layout, so only option rows are
            // tinted.
            if (seekBar == null || e.LayoutId != Resource.Layout.Vendor_QuantifiableOptions_Option)
                return;

            seekBar.Thumb.SetLegacyTint(_sliderColor);
            seekBar.ProgressDrawable.SetLegacyTint(_sliderColor);
        }

        /// <summary>
        /// Speaks the option's name and quantity when the slider gains accessibility focus, and the
        /// new quantity when a selection event fires while it is focused. The quantity is read at
        /// event time, so it reflects changes made after binding.
        /// </summary>
        private class SliderDelegate : View.AccessibilityDelegate
        {
            private readonly RangedQuantifiable<IMenuOption> _option;
            private readonly IMvxLanguageBinder _language;

            public SliderDelegate(RangedQuantifiable<IMenuOption> option, IMvxLanguageBinder languageBinder)
            {
                _option = option;
                _language = languageBinder;
            }

            public override void OnInitializeAccessibilityEvent(View host, AccessibilityEvent e)
            {
                if (e.EventType == EventTypes.ViewAccessibilityFocused)
                    host.AnnounceForAccessibility(_language.GetText("QuantifiableOptions_Android_SeekBarFocused", _option.Quantifiable.DisplayGroupOptionName, _option.Quantifiable.Quantity));
                else if (e.EventType == EventTypes.ViewSelected && host.IsAccessibilityFocused)
                    host.AnnounceForAccessibility(_language.GetText("QuantifiableOptions_Android_SeekBarChanged", _option.Quantifiable.Quantity));
            }
        }

        private void OnAdapterViewDataBound(object sender, SimpleRecyclerAdapter.RecyclerViewEventArgs e)
        {
            // The footer's data is the view model, so it leaves before any cast or view lookup.
            if (LayoutForPosition(e.Position) == _footerLayoutId)
                return;

            var rangedOption = e.Data as RangedQuantifiable<IMenuOption>;
            var slider = e.View.FindViewById<AdaSeekBar>(Resource.Id.OptionSlider);

            if (rangedOption == null || slider == null || LayoutForPosition(e.Position) != Resource.Layout.Vendor_QuantifiableOptions_Option)
                return;

            // Max and progress come from the option's range and current quantity. PreviousPosition
            // records the starting value for the one-step check in SliderProgressChanged.
            slider.Max = rangedOption.MaxValue;
            slider.Progress = rangedOption.Quantity;
            slider.PreviousPosition = slider.Progress;
            // Removing before adding keeps a recycled slider from gaining an extra subscription
            // each time it is rebound; the same holds for ProgressChanged below.
            slider.StopTrackingTouch -= TrackingStopped;
            slider.StopTrackingTouch += TrackingStopped;
            // The tag is an adapter position that counts headers, which is what _adapter.GetItem
            // expects in the handlers.
            slider.SetTag(Resource.Id.OptionSlider, e.Position); //set the position to get the item from the slider

            slider.ProgressChanged -= SliderProgressChanged;
            slider.ProgressChanged += SliderProgressChanged;
            // A new delegate on each bind ties the spoken text to the option now shown, since rows
            // are recycled.
            slider.SetAccessibilityDelegate(new SliderDelegate(rangedOption, ViewModel.Language));
        }

        /// <summary>
        /// Flattens groups into one list: a HeaderItem for each group with a non-blank key, then
        /// that group's options, then the view model as the footer item. For a group keyed "Sauce"
        /// with two options and a group keyed "" with one, the list is header, option, option,
        /// option, view model: five items.
        /// </summary>
        private void SetOptions()
        {
            var options = new List<object>();
            foreach (var groupGrouping in ViewModel.GroupedOptions)
            {
                if (!string.IsNullOrWhiteSpace(groupGrouping.Key))
                    options.Add(new HeaderItem(groupGrouping.Key));
                
                options.AddRange(groupGrouping);
            }

            options.Add(ViewModel);
            _optionsList.ItemsSource = options;
        }

        /// <summary>
        /// Checks run in this order. The last index is always the footer, HeaderItem entries get
        /// the header layout, and everything else is an option row. With five items, position 4 is
        /// the footer whatever its data.
        /// </summary>
        public int LayoutForPosition(int position)
        {
            if (position == _adapter.ItemCount - 1)
                return _footerLayoutId;

            if (_adapter.GetItem(position) is HeaderItem)
                return Resource.Layout.Vendor_OptionGroup_Header;

            return Resource.Layout.Vendor_QuantifiableOptions_Option;
        }

        private void SliderProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            // Changes while the slider lacks accessibility focus are ignored here. Touch drags are
            // reported when tracking stops.
            if (!((View) sender).IsAccessibilityFocused)
                return;

            var seekBar = e.SeekBar as AdaSeekBar;

            if (seekBar == null)
                return;

            var previousProgress = seekBar.PreviousPosition;
            var position = (int)((View)sender).GetTag(Resource.Id.OptionSlider);
            var option = (RangedQuantifiable<IMenuOption>)_adapter.GetItem(position);

            // Limits each change to one step from PreviousPosition. With previous 2 and new
            // progress 5, diff is 3 and the quantity becomes 3. With new progress 0, diff is -2
            // and it becomes 1. Both branches return without updating PreviousPosition or running
            // the command.
            var diff = e.SeekBar.Progress - previousProgress;

            if (diff > 1)
            {
                //Going up
                option.Quantity = previousProgress + 1;
                return;
            }

            if (Math.Abs(diff) > 1)
            {
                //Going down
                option.Quantity = previousProgress - 1;
                return;
            }

            // A change of one step or none is accepted. It becomes the new reference point and is
            // sent to the view model.
            seekBar.PreviousPosition = e.SeekBar.Progress;
            ViewModel.SliderDraggedCommand.Execute(option.Quantifiable);
        }

        private void TrackingStopped(object sender, EventArgs eventArgs)
        {
            // Sends the option's value once a touch drag ends, finding the item through the
            // position tag set at bind time.
            var position = (int)((View) sender).GetTag(Resource.Id.OptionSlider);
            var option = (RangedQuantifiable<IMenuOption>)_adapter.GetItem(position);
            ViewModel.SliderDraggedCommand.Execute(option.Quantifiable);
        }
    }
}
