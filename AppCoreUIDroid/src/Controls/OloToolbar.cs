using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Transitions;
using Android.Util;
using Android.Views;
using Android.Widget;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.Droid.Views;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Controls
{
    /// <summary>
    /// Toolbar with its own navigation button and title, so both can change with a transition:
    /// TransitionTo slides the new title in from the side the navigation hint names (a forward
    /// step from the right, back from the left); with the hint None the change is immediate.
    /// Taps on the navigation button come through AnimatedNavigationClick.
    /// </summary>
    public class OloToolbar : Toolbar, IAnimatedToolbar
    {
        private readonly ImageButton _navigationButton;
        private readonly TextView _titleView;

        public OloToolbar(Context context) : this(context, null)
        {
        }

        public OloToolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _navigationButton = new ImageButton(context) { Visibility = ViewStates.Gone };
            _titleView = new TextView(context);
            _titleView.SetTextColor(context.GetThemeColor(Resource.Attribute.olo_color_header_text));
            AddView(_navigationButton);
            AddView(_titleView);

            _navigationButton.Click += (sender, e) => AnimatedNavigationClick?.Invoke(this, e);
        }

        public event EventHandler AnimatedNavigationClick;

        public TransitionNavigationHint TransitionHint { get; set; } = TransitionNavigationHint.Initial;

        /// <summary>
        /// The navigation button's icon; no icon hides the button.
        /// </summary>
        public Drawable AnimatedNavigationIcon
        {
            get => _navigationButton.Drawable;
            set
            {
                _navigationButton.SetImageDrawable(value);
                _navigationButton.Visibility = value == null ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        public string AnimatedNavigationContentDescription
        {
            get => _navigationButton.ContentDescription;
            set => _navigationButton.ContentDescription = value;
        }

        public string CurrentTitle
        {
            get => _titleView.Text;
            set
            {
                Title = value;
                _titleView.Text = value;
            }
        }

        public void TransitionTo(string title, Drawable navigationIcon = null, string navigationContentDescription = null)
        {
            if (TransitionHint != TransitionNavigationHint.None)
            {
                var slide = TransitionInflater.From(Context).InflateTransition(
                    TransitionHint == TransitionNavigationHint.Reverse ? Resource.Transition.SlideRight : Resource.Transition.SlideLeft);
                TransitionManager.BeginDelayedTransition(this, slide);
            }

            CurrentTitle = title;
            AnimatedNavigationIcon = navigationIcon;
            AnimatedNavigationContentDescription = navigationContentDescription;
        }

        public void SetAdaFocusOnTitle()
        {
            _titleView.SetAdaFocus();
        }
    }
}
