/*
 * Shows a vendor's opening hours one calendar at a time, with a toggle for each calendar type the
 * view model provides. OnViewCreated maps each calendar type to a holder wrapping its toggle
 * views. OnLoadingComplete labels and reveals the toggles that have a matching calendar, wires
 * their clicks to ShowCalendar and shows the first calendar. ShowCalendar rebuilds the hours list
 * and moves the selection indicator. OnDestroyView releases each holder's views and handlers.
 */
using AppCore.Annotations;
using AppCore.ViewModels.Vendor;
using AppCoreUI.Droid.Configuration;
using AppCoreUI.DroidResources;
using MvvmCross.Localization;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MibeRex.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using Android.Views;
using AppCoreUI.Droid.Controls;
using AppCore.Data.Entities;
using Android.Content;

namespace AppCoreUI.Droid.Views.Vendor
{
    [HideBasket]
    public class VendorInfoView : FragmentBase
    {
        private LinearLayout _hoursContainer;
        /// <summary>
        /// False while OnLoadingComplete shows the initial calendar, so only later selections are
        /// announced through ReadState.
        /// </summary>
        private bool _initialized;

        private IDictionary<CalendarType, CalendarToggleHolder> _calendarToggles;

        protected override int LayoutId => Resource.Layout.Vendor_Info;
        public new VendorInfoViewModel ViewModel => (VendorInfoViewModel) base.ViewModel;

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _hoursContainer = view.FindViewById<LinearLayout>(Resource.Id.HoursContainer);

            CalendarToggleHolder CreateToggle(int containerId, int toggleId, int indicatorId, CalendarType calendarType)
            {
                return new CalendarToggleHolder(
        view.FindViewById<RelativeLayout>(containerId),
        view.FindViewById<TextView>(toggleId),
        view.FindViewById<View>(indicatorId), calendarType, Language);
            }
            // Delivery and dispatch share the same container, toggle and indicator views. Two
            // holders therefore subscribe to that one toggle, and a click raises both, each acting
            // only if its Click was set.
            _calendarToggles = new Dictionary<CalendarType, CalendarToggleHolder>
            {
                {(CalendarType)"business", CreateToggle(Resource.Id.BusinessCalendarContainer, Resource.Id.ShowBusinessCalendar, Resource.Id.BusinessCalendarIndicator,  (CalendarType)"business")},
                {(CalendarType)"delivery", CreateToggle(Resource.Id.DeliveryCalendarContainer, Resource.Id.ShowDeliveryCalendar, Resource.Id.DeliveryCalendarIndicator,  (CalendarType)"delivery")},
                {(CalendarType)"dispatch", CreateToggle(Resource.Id.DeliveryCalendarContainer, Resource.Id.ShowDeliveryCalendar, Resource.Id.DeliveryCalendarIndicator,  (CalendarType)"dispatch")},
                {(CalendarType)"curbsidepickup", CreateToggle(Resource.Id.CurbsideCalendarContainer, Resource.Id.ShowCurbsideCalendar, Resource.Id.CurbsideCalendarIndicator,  (CalendarType)"curbsidepickup")},
                {(CalendarType)"drivethru", CreateToggle(Resource.Id.DriveThruCalendarContainer, Resource.Id.ShowDriveThruCalendar, Resource.Id.DriveThruCalendarIndicator,  (CalendarType)"drivethru")},
                {(CalendarType)"dinein", CreateToggle(Resource.Id.DineInCalendarContainer, Resource.Id.ShowDineInCalendar, Resource.Id.DineInCalendarIndicator ,  (CalendarType)"dinein")},
            };

            AddFocusCommand(Resource.Id.FavoriteIcon, 1000, ViewModel.UpdateFavoriteLocationCommand);
        }

        protected override void OnLoadingComplete()
        {
            base.OnLoadingComplete();

            Title = Language.GetText("VendorInfo_Title");
            _initialized = false;

            foreach (var togglePair in _calendarToggles)
            {
                // Holders without a matching calendar get no label, no click action and no
                // visibility change.
                var calendar = ViewModel.Hours?.FirstOrDefault(cal => cal.CalendarType == togglePair.Key);

                if (calendar != null)
                {
                    togglePair.Value.Text = calendar.Label;
                    togglePair.Value.Click = ShowCalendar;
                    togglePair.Value.Container.Visibility = ViewStates.Visible;
                }
            }
            // Starts on the first calendar listed in Hours.
            ShowCalendar(ViewModel.Hours?.FirstOrDefault()?.CalendarType);
            _initialized = true;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Clear unhooks each toggle's click and drops its view references before the map is
            // emptied. OnViewCreated builds a new map for the next view.
            foreach (var toggle in _calendarToggles)
            {
                toggle.Value.Clear();
            }
            _calendarToggles.Clear();
        }

        /// <summary>
        /// Clears the hours list first, so a blank type leaves it empty. Otherwise it records the
        /// type on the view model, moves the selection to this type's holder and adds one row per
        /// day. The type must be a key of _calendarToggles and match exactly one calendar in Hours,
        /// or the indexer or Single throws.
        /// </summary>
        private void ShowCalendar(CalendarType calendarType)
        {
            _hoursContainer.RemoveAllViews();

            if (string.IsNullOrWhiteSpace((string)calendarType))
                return;

            ViewModel.SelectedCalendarType = calendarType;

            // Each selected holder is cleared before the new one is set, so at most one holder is
            // marked selected.
            foreach (var toggle in _calendarToggles.Where(cp => cp.Value.Selected))
                toggle.Value.Selected = false;

            _calendarToggles[calendarType].Selected = true;
            if (_initialized)
            {
                _calendarToggles[calendarType].ReadState();
            }

            foreach (var day in ViewModel.Hours.Single(cal => cal.CalendarType == calendarType).Days)
            {
                var view = this.BindingInflate(Resource.Layout.Vendor_Info_WorkingHours, null);

                view.FindViewById<TextView>(Resource.Id.Day).Text = day.Key.ToString();
                // Each day's entries are joined one per line, so two hour ranges for a day show as
                // two lines.
                view.FindViewById<TextView>(Resource.Id.Hours).Text = string.Join(Environment.NewLine, day.Value);

                _hoursContainer.AddView(view);
            }
        }

        /// <summary>
        /// Wraps one toggle's views. The indicator mirrors Selected, and clicks forward this
        /// holder's CalendarType to Click. Clear undoes the subscription made in the constructor.
        /// </summary>
        private class CalendarToggleHolder 
        {
            private TextView _toggle;
            private View _indicator;
            private readonly IMvxLanguageBinder _language;
            private bool _selected;

            public RelativeLayout Container { get; private set; }
            public CalendarType CalendarType { get; private set; }
            public Action<CalendarType> Click { get; set; }

            public string Text { 
                // Reading after Clear returns null instead of touching the released view.
                get => _toggle?.Text;
                set
                {
                    _toggle.Text = value;
                }
            }

            public bool Selected {
                get => _selected;
                set
                {
                    _selected = value;
                    SetIndicator();
                }
            }

            private void SetIndicator()
            {
                // Invisible rather than Gone, so the indicator keeps its space and the layout does
                // not shift.
                _indicator.Visibility = _selected ? ViewStates.Visible : ViewStates.Invisible;
            }

            public CalendarToggleHolder(RelativeLayout container, TextView toggle, View indicator, CalendarType calendarType, IMvxLanguageBinder language)
            {
                _toggle = toggle;
                _language = language;
                _toggle.Click += OnClick;

                _indicator = indicator;
                Container = container;
                CalendarType = calendarType;
            }

            public void ReadState()
            {
                // Announces the toggle's text followed by the localized selected word, and only
                // when this holder is selected.
                if (_selected)
                {
                    _toggle.AnnounceForAccessibility($"{_toggle.Text} {_language.GetText("Accessibility_Selected")}");
                }
            }

            /// <summary>
            /// Called from OnDestroyView. Afterwards the holder keeps no views and its Click is
            /// null.
            /// </summary>
            public void Clear()
            {
                _toggle.Click -= OnClick;
                _toggle = null;
                Container = null;
                _indicator = null;
                Click = null;
            }

            private void OnClick(object sender, EventArgs e)
            {
                Click?.Invoke(CalendarType);
            }
        }
    }
}
