/*
 * Base fragments for MvvmCross views: the non-generic form binds to ViewModelBase, and subclasses
 * supply only a layout resource. The generic base sets up the binding context on creation,
 * inflates the layout through MvvmCross binding and offers localized text lookup. While a fragment
 * animation runs, hardware rendering is enabled for the fragment view and the activity's extended
 * toolbar frame, then disabled again at the end.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Transitions;
using Android.Views;
using Android.Views.Accessibility;
using Android.Views.Animations;
using Android.Views.InputMethods;
using AppCore.ViewModels.Base;
using AppCoreUI.Droid.Dialogs;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.Droid.Views;
using AppCoreUI.DroidResources;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace AppCoreUI.Droid.Views
{
    public abstract class OloFragmentBase : OloFragmentBase<ViewModelBase>
    {
        protected OloFragmentBase()
        {
        }
    }

    public abstract class OloFragmentBase<T> : MvxFragment<T> where T : class, MvvmCross.ViewModels.IMvxViewModel
    {
        protected abstract int LayoutId { get; }

        /// <summary>
        /// Resolved from the IoC container on every access rather than cached.
        /// </summary>
        protected MvvmCross.Localization.IMvxLanguageBinder Language => MvvmCross.Mvx.Resolve<MvvmCross.Localization.IMvxLanguageBinder>();

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The binding context has to exist before OnCreateView binds the layout.
            this.EnsureBindingContextIsSet(LayoutInflater.From(Activity));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base view is built with a null container and its result discarded; the returned
            // view is bound from LayoutId and not attached, as the fragment manager adds it to the
            // container.
            base.OnCreateView(inflater, null, savedInstanceState);
            return this.BindingInflate(LayoutId, container, false);
        }

        public override Animation OnCreateAnimation(int transit, bool enter, int nextAnim)
        {
            Animation anim = base.OnCreateAnimation(transit, enter, nextAnim);

            // When the base supplies no animation but the transaction names one (a non-zero
            // resource), it is loaded here so the hooks below still apply.
            if (anim == null && nextAnim != 0)
            {
                anim = AnimationUtils.LoadAnimation(Activity, nextAnim);
            }

            if (anim != null)
            {
                anim.AnimationStart += OnAnimationStart;
                anim.AnimationEnd += OnAnimationEnd;
            }

            return anim;
        }

        protected string GetLanguage(string key)
        {
            return Language.GetText(key);
        }

        protected string GetLanguage(string key, params object[] args)
        {
            return Language.GetText(key, args);
        }

        private void OnAnimationStart(object sender, Animation.AnimationStartEventArgs e)
        {
            if (Activity != null)
            {
                Activity.FindViewById(Resource.Id.ExtendedToolbarContentFrame).EnableHardwareRendering(true);
            }
            if (View != null)
            {
                View.EnableHardwareRendering(true);
            }
        }

        private void OnAnimationEnd(object sender, Animation.AnimationEndEventArgs e)
        {
            if (Activity != null)
            {
                Activity.FindViewById(Resource.Id.ExtendedToolbarContentFrame).EnableHardwareRendering(false);
            }

            if (View != null)
            {
                View.EnableHardwareRendering(false);
            }

            // The handlers are removed from the finished animation so the same Animation object
            // does not run them again.
            e.Animation.AnimationStart -= OnAnimationStart;
            e.Animation.AnimationEnd -= OnAnimationEnd;
        }
    }
}
