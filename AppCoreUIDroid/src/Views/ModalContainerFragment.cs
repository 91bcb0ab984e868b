/*
 * Hosts a stack of child screens inside a modal with its own toolbar. While resumed, it listens to
 * its child fragment manager's lifecycle callbacks, hands each ITitledView child delegates for
 * updating the title and focusing it for accessibility, and withdraws them when that child is
 * destroyed. Title updates show either no navigation icon or a back arrow depending on the child
 * back stack depth. The toolbar's close item clears the whole modal stack through the view model.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using AppCoreUI.Droid.Controls;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views
{
    public class ModalContainerFragment : OloFragmentBase
    {
        /// <summary>
        /// The first child back stack entry is the modal's own first screen, so more entries mean
        /// there is somewhere to go back to. Example: 2 entries show the back arrow; 1 shows none
        /// and updates the close item.
        /// </summary>
        private const int HasBackStackThreshold = 1;

        private OloFragmentLifecycleCallbacks _lifecycleCallbacks;

        private OloToolbar _toolbar;

        private Drawable _backArrow;

        private string _backArrowContentDescription;

        public IAnimatedToolbar Toolbar => _toolbar;

        protected override int LayoutId => Resource.Layout.ModalContainerFragment;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Created once per fragment instance; handlers are attached and registered only
            // between OnResume and OnPause.
            _lifecycleCallbacks = new OloFragmentLifecycleCallbacks();
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            _toolbar = view.FindViewById<OloToolbar>(Resource.Id.Toolbar);
            // Mutate gives this fragment its own drawable state, so tinting does not change other
            // users of the same arrow resource.
            _backArrow = Resources.GetDrawable(Resource.Drawable.arrow_back).Mutate();
            _backArrow.SetLegacyTint(Activity.GetThemeColor(Resource.Attribute.olo_color_header_text));
            _backArrowContentDescription = GetLanguage("Home_Ada_Back");
            InflateMenu();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.CloseModal)
            {
                // Clearing runs on a worker thread, and the item is reported as handled without
                // waiting.
                Task.Run(async () =>
                {
                    await ViewModel?.ClearModalStackCommand.ExecuteAsync();
                });
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnResume()
        {
            base.OnResume();
            _lifecycleCallbacks.FragmentCreated += OnFragmentCreated;
            _lifecycleCallbacks.FragmentDestroyed += OnFragmentDestroyed;
            _toolbar.AnimatedNavigationClick += OnBackPressed;
            _toolbar.MenuItemClick += OnMenuItemClicked;
            // Passing false registers for direct children only, not for their nested fragments.
            ChildFragmentManager.RegisterFragmentLifecycleCallbacks(_lifecycleCallbacks, false);
        }

        public override void OnPause()
        {
            // Unregistering first stops callbacks before the handlers are removed.
            ChildFragmentManager.UnregisterFragmentLifecycleCallbacks(_lifecycleCallbacks);
            _lifecycleCallbacks.FragmentCreated -= OnFragmentCreated;
            _lifecycleCallbacks.FragmentDestroyed -= OnFragmentDestroyed;
            _toolbar.AnimatedNavigationClick -= OnBackPressed;
            _toolbar.MenuItemClick -= OnMenuItemClicked;
            base.OnPause();
        }

        private void UpdateCloseIcon()
        {
            // At the root screen the close item's title is the Modal_Popup_Cancel text formatted
            // with the current toolbar title; at any other depth the item is left as it is.
            if (ChildFragmentManager.BackStackEntryCount != HasBackStackThreshold)
            {
                return;
            }

            _toolbar.Menu.FindItem(Resource.Id.CloseModal).SetTitle(GetLanguage("Modal_Popup_Cancel", _toolbar.Title));
        }

        private void InflateMenu()
        {
            _toolbar.InflateMenu(Resource.Menu.ModalDialog);
            _toolbar.Menu.SetTintedIconToMenuItem(Resource.Id.CloseModal, Resources.GetDrawable(Resource.Drawable.close), Activity);
        }

        private void UpdateTitle(string title)
        {
            // Children may report a title before OnViewCreated has found the toolbar; such calls
            // are ignored.
            if (_toolbar == null)
            {
                return;
            }

            var hasBackStack = ChildFragmentManager.BackStackEntryCount > HasBackStackThreshold;
            // A null icon and description hide the navigation button on the root screen.
            _toolbar.TransitionTo(title, hasBackStack ? _backArrow : null, hasBackStack ? _backArrowContentDescription : null);
            UpdateCloseIcon();
        }

        private void OnBackPressed(object sender, EventArgs e)
        {
            // The back arrow hands the click to the hosting activity's back handling.
            Activity.OnBackPressed();
        }

        private void OnMenuItemClicked(object sender, Android.Support.V7.Widget.Toolbar.MenuItemClickEventArgs e)
        {
            if (e.Item.ItemId == Resource.Id.CloseModal)
            {
                ViewModel?.ClearModalStackCommand.Execute();
            }
        }

        private void OnFragmentCreated(object sender, OloFragmentLifecycleCallbacks.FragmentEventArgs e)
        {
            if (e.Fragment is ITitledView view)
            {
                // Children call these delegates to change the modal title and move accessibility
                // focus to it; OnFragmentDestroyed clears them, so a destroyed child no longer
                // reaches this toolbar.
                view.UpdateTitleDelegate = UpdateTitle;
                view.SetAdaFocusOnTitleDelegate = delegate
                {
                    _toolbar.SetAdaFocusOnTitle();
                };
            }
        }

        private void OnFragmentDestroyed(object sender, OloFragmentLifecycleCallbacks.FragmentEventArgs e)
        {
            if (e.Fragment is ITitledView view)
            {
                view.UpdateTitleDelegate = null;
                view.SetAdaFocusOnTitleDelegate = null;
            }
        }
    }
}
