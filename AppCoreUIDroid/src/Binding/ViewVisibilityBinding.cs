/*
 * One-way binding that turns a bound value into view visibility and can announce the change to
 * accessibility users. Values that convert to true show the view; other values make it Gone or
 * Invisible, depending on the constructor flag. A string tag starting with "announce:" names a
 * localized text key. When the visibility really changes, the text for that key is announced
 * through IAccessibilityManager before the new state is applied.
 */
using AppCore;
using MvvmCross;
using MvvmCross.Binding;
using MvvmCross.Binding.Extensions;
using MvvmCross.Localization;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.Target;
using System;
using Android.Views;
using MvvmCross.Plugin.Visibility;

namespace AppCoreUI.Droid.Binding
{


    [Preserve(AllMembers = true)]
    public class ViewVisibilityBinding : MvxBaseViewVisibleBinding
    {
        private const string AnnounceTagSeparator = ":";
        /// <summary>
        /// Compared case-insensitively; the rest of the tag after this prefix is the key.
        /// </summary>
        private const string AnnounceTagPrefix = "announce:";

        private IMvxLanguageBinder _language;
        private bool CollapsedIsGone { get; }
        public ViewVisibilityBinding(View view, bool collapsedIsGone = true) : base(view)
        {
            CollapsedIsGone = collapsedIsGone;

            // Resolved once when the binding is created, so an IMvxLanguageBinder must already be
            // registered with MvvmCross.
            _language = Mvx.Resolve<IMvxLanguageBinder>();
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValueImpl(object target, object value)
        {
            // ConvertToBoolean decides whether the value counts as true; a false result uses the
            // collapsed state chosen by CollapsedIsGone.
            var state = value.ConvertToBoolean() ? ViewStates.Visible : GetCollapsedState();
            // Read before the assignment below, so ShouldAnnounce compares the old state with the
            // new one.
            var previousState = View.Visibility;

            var announceKey = GetAdaAnnounceKey();
            if (ShouldAnnounce(previousState, state, announceKey))
            {
                string baseMessage = (state == ViewStates.Visible ? "Ada_ViewVisibilityChange_Visible" : "Ada_ViewVisibilityChange_Hidden");
                // The localized visible or hidden phrase is passed as the argument when the key's
                // text is looked up, so that text can include it.
                Mvx.Resolve<IAccessibilityManager>().Announcement(_language.GetText(announceKey, _language.GetText(baseMessage)), 100);
            }

            View.Visibility = state;
        }

        private string GetAdaAnnounceKey()
        {
            if (View.Tag == null)
            {
                return string.Empty;
            }

            // A tag of "announce:CartBadge" yields the key "CartBadge"; a tag without the prefix
            // yields no key and so no announcement.
            string fullTag = (string)View.Tag;
            if (!fullTag.StartsWith(AnnounceTagPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            return fullTag.Substring(AnnounceTagPrefix.Length);
        }

        private bool ShouldAnnounce(ViewStates currentState, ViewStates newState, string announceKey)
        {
            if (string.IsNullOrEmpty(announceKey)) return false;
            if (newState == currentState) return false;

            // Don't announce if the view is being hidden before its been initialized
            // This makes sure we don't get two announcements on first set of the value
            if (!View.IsLaidOut && newState == ViewStates.Visible) return true;

            // Once the view is laid out, every real change is announced; before layout, only
            // becoming visible is.
            return View.IsLaidOut;
        }

        private ViewStates GetCollapsedState()
        {
            // Gone removes the view from layout, while Invisible keeps its space.
            return CollapsedIsGone
                ? ViewStates.Gone
                : ViewStates.Invisible;
        }
    }
}
