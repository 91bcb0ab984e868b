/*
 * Base class for MvvmCross fragments that ties the Android fragment lifecycle to a view model's
 * loading state, screen title and accessibility focus. A flag set in OnViewCreated makes OnStart
 * either treat loading as already complete or wait for the view model's LoadingComplete event.
 * Once loading has finished and the fragment is resumed, initial accessibility focus is set after
 * a delay. Modal open and close messages return focus when the last modal closes. The title
 * reaches a delegate or the activity's title bar only while the fragment is visible, and
 * subclasses can draw a scaled image at the bottom of the background.
 */
using System;
using System.Collections.Generic;
using AppCore;
using AppCore.Extensions;
using AppCore.Messaging.Messages;
using AppCore.ViewModels;
using AppCore.ViewModels.Base;
using AppCoreUI.Droid.Extensions;
using AppCoreUI.Droid.Views.Toolbars;
using Android.Views;
using Android.Views.Accessibility;
using Android.Views.InputMethods;
using Android.Graphics;
using Android.Graphics.Drawables;
using System.Linq;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using AppCoreUI.Droid.Configuration;
using AppCoreUI.DroidResources;

namespace AppCoreUI.Droid.Views
{
    public abstract class FragmentBase<T> : OloFragmentBase<T>, IMvxOverridePresentationAttribute, IFragmentBase, ITitledView
        where T : ViewModelBase
    {
        protected ILoadingIndicatorDisplay LoadingIndicator = Mvx.Resolve<ILoadingIndicatorDisplay>();

        public UpdateTitleDelegate UpdateTitleDelegate { get; set; }
        public SetAdaFocusOnTitleDelegate SetAdaFocusOnTitleDelegate { get; set; }

        /// <summary>
        /// Delay in milliseconds between loading-and-resume and setting initial accessibility
        /// focus.
        /// </summary>
        protected virtual int InitialAdaFocusDelay => 350;
        protected virtual int PresentationContentFrameId => Resource.Id.ContentFrame;
        protected virtual Type PresentationHostActivityViewModelType => typeof(AppContainerViewModel);
        protected virtual Type PresentationHostFragmentViewType => null;
        protected virtual bool PresentationAddToBackStack => true;

        private MvxSubscriptionToken _modalChangeToken;

        /// <summary>
        /// Count of open modals, tracked from ModalViewChangedMessage; it never drops below zero.
        /// </summary>
        private int _modalViewCount;
        private bool _loaded;
        private bool _resumed;
        private string _title;
        /// <summary>
        /// Set for each newly created view; it tells the next OnStart to handle loading completion,
        /// and OnStart clears it once that is done.
        /// </summary>
        private bool _viewShouldRegisterLoadingComplete;
        private bool _isVisible;
        BitmapDrawable _bottomBackgroundImage;

        public virtual string ToolbarFragmentTag => nameof(EmptyToolbarFragment);

        /// <summary>
        /// Reads the system accessibility manager's enabled state on each access.
        /// </summary>
        protected bool IsAdaEnabled
        {
            get
            {
                AccessibilityManager mgr = (AccessibilityManager)Context.GetSystemService(Android.Content.Context.AccessibilityService);
                return mgr.IsEnabled;
            }
        }
        public string Title
        {
            get
            {
                return _title;
            }

            // While the fragment is not visible, the value is only stored. OnResume assigns it
            // again, which pushes it to UpdateTitleDelegate if that is set, and otherwise to the
            // activity's title bar.
            set
            {
                _title = value;
                if (_isVisible)
                {
                    if (this.UpdateTitleDelegate != null)
                    {
                        this.UpdateTitleDelegate(_title);
                    }
                    else
                    {
                        Activity.UpdateTitleBar(_title);
                    }
                }
            }
        }

        public bool OverrideInitialAdaFocus { get; set; }

        public FragmentBase()
        {
            _loaded = false;
            _resumed = false;
            OverrideInitialAdaFocus = false;
        }

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The default title comes from a TitleAttribute on the runtime type, or is an empty
            // string when there is none.
            _title = DefaultTitle;
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            // A layout without its own background gets the theme's background colour, which
            // ShowBottomImage later uses as its lower layer.
            if (view.Background == null)
            {
                var color = this.Activity.GetThemeColor(Resource.Attribute.olo_color_background);
                view.SetBackgroundColor(color);
            }

            // The bottom image needs the view's laid-out size, so drawing waits for a layout pass
            // through the listener.
            if (BottomImageResourceId > 0)
            {
                view.ViewTreeObserver.AddOnGlobalLayoutListener(new OnGlobalLayoutListener(this, view));
            }

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // The bitmap's native memory is released with the drawable, and the field is cleared
            // so a recreated view starts fresh.
            if (_bottomBackgroundImage != null)
            {
                _bottomBackgroundImage.Bitmap.Dispose();
                _bottomBackgroundImage.Dispose();
                _bottomBackgroundImage = null;
            }
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The next OnStart will handle loading completion for this view; the enter transition
            // stays postponed until the loading-complete handler starts it.
            _viewShouldRegisterLoadingComplete = true;
            this.PostponeEnterTransition();
        }

        public override void OnResume()
        {
            base.OnResume();
            ViewModel.OnResume();
            _isVisible = true;
            // Assigning the title again now that _isVisible is true pushes it to the title bar; a
            // blank title leaves the bar unchanged.
            if (!string.IsNullOrWhiteSpace(Title))
            {
                Title = Title;
            }

            // The subscription lasts only from OnResume to OnPause, so modal changes while paused
            // are not counted.
            _modalChangeToken = ViewModel.Messenger.Subscribe<ModalViewChangedMessage>(OnModalViewChange);

            Activity?.RunOnUiThread(() => ViewModel.AnalyticsEngine.LogScreenHit(GetType().Name));
            _resumed = true;
            // When loading finished before resume, this call is the one that triggers initial
            // focus.
            OnLoadedAndResumed();
        }

        public override void OnStop()
        {
            base.OnStop();
            // The handler is removed unconditionally; OnStart adds it back only when the flag
            // below is set.
            ViewModel.LoadingComplete -= OnLoadingComplete;
            // If loading was still pending, the next OnStart must check again. If loading had
            // completed, the flag stays cleared, so the loading-complete path does not repeat
            // unless a new view is created.
            if (!_loaded)
            {
                _viewShouldRegisterLoadingComplete = true;
            }
            _isVisible = false;
            _loaded = false;
        }

        public virtual MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request)
        {
            // Tells MvvmCross how to show this fragment, using the overridable presentation
            // properties; a null request gives a null ViewModelType.
            return new MvxFragmentPresentationAttribute()
            {
                ActivityHostViewModelType = PresentationHostActivityViewModelType,
                ViewModelType = request?.ViewModelType,
                FragmentContentId = PresentationContentFrameId,
                FragmentHostViewType = PresentationHostFragmentViewType,
                AddToBackStack = PresentationAddToBackStack,
            };
        }

        public void SetAdaFocusOnTitle()
        {
            if (this.SetAdaFocusOnTitleDelegate != null)
            {
                this.SetAdaFocusOnTitleDelegate();
            }
            else
            {
                Activity.SetAdaFocusOnTitle();
            }
        }

        public virtual OloFragmentBase CreateToolbarFragment()
        {
            return new EmptyToolbarFragment();
        }

        /// <summary>
        /// OnStart calls this directly and LoadingComplete raises it. The work is marshalled to the
        /// UI thread, and nothing happens when the fragment has no activity.
        /// </summary>
        private void OnLoadingComplete(object s, EventArgs e)
        {
            this.Activity?.RunOnUiThread(new System.Action(() =>
            {
                OnLoadingComplete();
                _loaded = true;
                OnLoadedAndResumed();
                this.StartPostponedEnterTransition();
            }));
        }

        /// <summary>
        /// Initial focus needs both loaded and resumed, so whichever happens last triggers it;
        /// setting OverrideInitialAdaFocus skips it entirely.
        /// </summary>
        private void OnLoadedAndResumed()
        {
            if (!_loaded || !_resumed || OverrideInitialAdaFocus)
            {
                return;
            }

            OverrideInitialAdaFocus = false;
            // Focus is set from a thread-pool task after InitialAdaFocusDelay milliseconds; the
            // task is neither awaited nor cancelled.
            _ = System.Threading.Tasks.Task.Run(async () =>
              {
                  await System.Threading.Tasks.Task.Delay(InitialAdaFocusDelay);
                  SetInitialAdaFocus();
              });
        }

        private void OnLoadingDismissed(object s, EventArgs e)
        {
            this.Activity?.RunOnUiThread(new System.Action(() => OnLoadingDismissed()));
        }

        public override void OnStart()
        {
            base.OnStart();
            // When loading is already done, the completion path runs at once; otherwise it waits
            // for the LoadingComplete event.
            if (_viewShouldRegisterLoadingComplete)
            {
                if (!ViewModel.IsLoading)
                {
                    this.OnLoadingComplete(this, null);
                }
                else
                {
                    ViewModel.LoadingComplete += OnLoadingComplete;
                }

                _viewShouldRegisterLoadingComplete = false;
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            _resumed = false;

            // Undoes the OnResume subscription and clears the token, so a repeated pause skips
            // this step.
            if (_modalChangeToken != null)
            {
                ViewModel.Messenger.Unsubscribe<ModalViewChangedMessage>(_modalChangeToken);
                _modalChangeToken = null;
            }

            if (this.View == null) return;

            InputMethodManager imm = (InputMethodManager)this.View.Context.GetSystemService(Android.Content.Context.InputMethodService);
            imm.HideSoftInputFromWindow(this.View.WindowToken, HideSoftInputFlags.None);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // The view model is disposed together with the fragment and its reference set to null,
            // so ViewModel is null after OnDestroy.
            ViewModel.Dispose();
            ViewModel = null;
        }

        protected virtual void OnLoadingComplete()
        {
        }

        private void OnModalViewChange(ModalViewChangedMessage message)
        {
            // Example: start, start, end leaves the count at 1 and focus unchanged; the next end
            // brings it to 0 and focus returns. An end message while the count is already 0 also
            // resets focus.
            if (message.IsStarted)
            {
                _modalViewCount++;
            }
            else if (_modalViewCount > 0)
            {
                _modalViewCount--;
            }

            if (_modalViewCount == 0)
            {
                SetInitialAdaFocus();
            }
        }

        protected virtual void OnLoadingDismissed()
        {
        }

        private AppConfigBase Configuration => ViewModel.Configuration as AppConfigBase;

        private string DefaultTitle => GetType().GetCustomAttributes(true)
                                       .OfType<TitleAttribute>()
                                       .SingleOrDefault()?
                                       .Title
                                       ?? string.Empty;

        public virtual void SetInitialAdaFocus()
        {
            SetAdaFocusOnTitle();
        }

        /// <summary>
        /// Registers an action with the view model's focus setter, to run for the given commands.
        /// The int it receives is matched as an error code by the view-pair overload.
        /// </summary>
        protected void AddFocusCommand(Action<int> focusAction, params ICommand[] commands)
        {
            ViewModel.AccessibilityManager.FocusSetter.AddFocusCommand(focusAction, commands);
        }

        /// <summary>
        /// This overload captures the view reference now. The viewId overloads look the id up when
        /// the action runs, and do nothing when no view carries it.
        /// </summary>
        protected void AddFocusCommand(View view, params ICommand[] commands)
        {
            AddFocusCommand(_ =>
            {
                var viewToFocus = view;
                if (viewToFocus == null)
                {
                    return;
                }

                viewToFocus.SetAdaFocus();
            }, commands);
        }

        protected void AddFocusCommand(int viewId, params ICommand[] commands)
        {
            AddFocusCommand(_ =>
            {
                var viewToFocus = View;
                if (viewToFocus == null)
                {
                    return;
                }

                var view = viewToFocus.FindViewById(viewId);
                if (view == null)
                {
                    return;
                }

                view.SetAdaFocus();
            }, commands);
        }

        /// <summary>
        /// Every pair whose first item equals the received error code gets focus on its second
        /// item's view after 350 ms.
        /// </summary>
        protected void AddFocusCommand(IEnumerable<Tuple<int, int>> viewPairs, ICommand command)
        {
            AddFocusCommand(errorCode =>
            {
                foreach (var pair in viewPairs)
                {
                    if (pair.Item1 == errorCode)
                    {
                        SetFocusOn(pair.Item2, 350);
                    }
                }
            }, command);
        }

        protected void AddFocusCommand(View view, int focusDelay, params ICommand[] commands)
        {
            AddFocusCommand(_ =>
            {
                var viewToFocus = view;
                if (viewToFocus == null)
                {
                    return;
                }

                viewToFocus.SetAdaFocus(focusDelay);
            }, commands);
        }

        protected void AddFocusCommand(int viewId, int focusDelay, params ICommand[] commands)
        {
            AddFocusCommand(_ =>
            {
                SetFocusOn(viewId, focusDelay);
            }
            , commands);
        }

        protected void SetFocusOn(int viewId, int focusDelay = 350)
        {
            var viewToFocus = View;
            if (viewToFocus == null)
            {
                return;
            }

            var view = viewToFocus.FindViewById(viewId);
            if (view == null)
            {
                return;
            }

            view.SetAdaFocus(focusDelay);
        }

        /// <summary>
        /// One-shot layout listener: on the first pass with a non-zero width it removes itself and
        /// draws the bottom image, so the bitmap is not decoded again on later layouts.
        /// </summary>
        class OnGlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
        {
            readonly View _view;
            readonly FragmentBase<T> _fragment;

            public OnGlobalLayoutListener(FragmentBase<T> fragment, View view)
            {
                _view = view;
                _fragment = fragment;
            }

            public void OnGlobalLayout()
            {
                if (_view != null)
                {
                    if (_view.Width > 0)
                    {
                        _view.ViewTreeObserver.RemoveGlobalOnLayoutListener(this);
                        _fragment.ShowBottomImage();
                    }
                }
            }
        }

        /// <summary>
        /// Scales the bitmap up or down to fit inside maxWidth by maxHeight, keeping its aspect
        /// ratio, and disposes the input. Example: 1000×500 into 400×800 compares ratio 2 with 0.5,
        /// so width is fixed at 400 and height becomes 200.
        /// </summary>
        private static Bitmap resizeBitmap(Bitmap bitmap, int maxWidth, int maxHeight)
        {
            using (bitmap)
            {
                double bitmapRatio = (double)bitmap.Width / (double)bitmap.Height;
                int newWidth = maxWidth;
                int newHeight = maxHeight;
                if (bitmapRatio >= ((double)maxWidth / (double)maxHeight))
                {
                    newHeight = (int)(newWidth / bitmapRatio);
                }
                else
                {
                    newWidth = (int)(newHeight * bitmapRatio);
                }
                return Bitmap.CreateScaledBitmap(bitmap, newWidth, newHeight, true);
            }
        }

        protected virtual int BottomImageResourceId { get => 0; }

        protected void ShowBottomImage()
        {
            if (this.View == null || this.View.Width <= 0 || this.View.Height <= 0)
            {
                return;
            }

            var width = this.View.Width - Activity.DpToPx(32); // padding 16dp on left and right side
            var height = this.View.Height;

            // Decode the resource
            BitmapFactory.Options options = new BitmapFactory.Options();
            // The first decode reads only the image's dimensions into options, without allocating
            // pixels.
            options.InJustDecodeBounds = true;
            BitmapFactory.DecodeResource(Resources, BottomImageResourceId, options);

            options.InSampleSize = 1;
            int maxWidth = width;
            int maxHeight = height;
            // Doubles the sample size while halving once more would still leave either side larger
            // than the target. Example: 2000×1000 into 500×1600 stops at 2 and decodes 1000×500,
            // which resizeBitmap then fits to 500×250.
            while (maxWidth < (options.OutWidth / (options.InSampleSize * 2)) ||
                maxHeight < (options.OutHeight / (options.InSampleSize * 2)))
            {
                options.InSampleSize *= 2;
            }

            options.InJustDecodeBounds = false;
            Bitmap originalBitmap = BitmapFactory.DecodeResource(Resources, BottomImageResourceId, options);
            originalBitmap = resizeBitmap(originalBitmap, maxWidth, maxHeight);

            _bottomBackgroundImage = new BitmapDrawable(Resources, originalBitmap);
            _bottomBackgroundImage.Gravity = GravityFlags.CenterHorizontal | GravityFlags.Bottom;

            // The image is layered over the existing background at bottom centre, through
            // SetBackgroundAndPreservePadding.
            var layerDrawable = new LayerDrawable(new Drawable[] { this.View.Background, _bottomBackgroundImage });
            this.View.SetBackgroundAndPreservePadding(layerDrawable);
        }

        protected void HideBottomImage()
        {
            if (this.View == null)
            {
                return;
            }

            // Replaces the whole background with the theme's menu background colour; the bitmap
            // stays referenced until OnDestroyView disposes it.
            var color = this.Activity.GetThemeColor(Resource.Attribute.olo_color_menu_background);
            this.View.SetBackgroundColor(color);
        }
    }

    /// <summary>
    /// Non-generic base for fragments whose view model is typed only as ViewModelBase.
    /// </summary>
    public abstract class FragmentBase : FragmentBase<ViewModelBase>
    {
        protected FragmentBase() { }
    }
}
