// Stand-in for MvvmCross's Android binding (MvvmCross.Platforms.Android.Binding, .Binders,
// .BindingContext, .Target): the binding context that inflates a layout with bindings (each view's
// local:MvxBind text is bound to the context's DataContext through the inflater's factory hook), the
// inflater factory the app may replace, the Android target bindings (Text two-way on edit fields,
// Checked two-way on compound buttons, Progress two-way on seek bars, visibility, Click enabling the
// view while its command can execute) and the Android binding builder that registers them.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.Binders;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Target;

namespace MvvmCross.Platforms.Android.Binding.Binders
{
    public interface IMvxLayoutInflaterHolderFactory
    {
        View BindCreatedView(View view, Context context, IAttributeSet attrs);
    }

    public interface IMvxLayoutInflaterHolderFactoryFactory
    {
        IMvxLayoutInflaterHolderFactory Create(object bindingSource);
    }

    /// <summary>Binds a created view as its local:MvxBind attribute says, in the binding context it was made for.</summary>
    public class MvxBindingLayoutInflaterFactory : IMvxLayoutInflaterHolderFactory
    {
        public MvxBindingLayoutInflaterFactory(object source) => Source = source;

        protected object Source { get; }

        public virtual View BindCreatedView(View view, Context context, IAttributeSet attrs)
        {
            // Only the MvxBind attribute is read here, whereas MvvmCross's Android binder also
            // applies MvxLang, so an MvxLang attribute binds nothing in this stub.
            var bindingText = attrs?.GetAttributeValue(MvxAndroidBindingContext.ResAuto, "MvxBind");
            if (view != null && !string.IsNullOrWhiteSpace(bindingText) && Source is IMvxBindingContext bindingContext)
                bindingContext.AddBindings(view, bindingText);
            return view;
        }
    }

    public class MvxLayoutInflaterFactoryFactory : IMvxLayoutInflaterHolderFactoryFactory
    {
        public IMvxLayoutInflaterHolderFactory Create(object bindingSource) => new MvxBindingLayoutInflaterFactory(bindingSource);
    }
}

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public interface IMvxLayoutInflaterHolder
    {
        LayoutInflater LayoutInflater { get; }
    }

    public class MvxLayoutInflaterHolder : IMvxLayoutInflaterHolder
    {
        public MvxLayoutInflaterHolder(LayoutInflater layoutInflater) => LayoutInflater = layoutInflater;

        public LayoutInflater LayoutInflater { get; }
    }

    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }
        View BindingInflate(int resourceId, ViewGroup viewGroup);
        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot);
    }

    /// <summary>
    /// Inflates layouts whose views are bound to this context's DataContext. While it inflates it is
    /// the Current context, so list views made by the layout take it for their item templates.
    /// </summary>
    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        internal const string ResAuto = "http://schemas.android.com/apk/res-auto";

        [ThreadStatic] private static Stack<IMvxAndroidBindingContext> _current;

        private readonly Context _droidContext;

        public MvxAndroidBindingContext(Context droidContext, IMvxLayoutInflaterHolder layoutInflaterHolder, object source = null)
            : base(source)
        {
            _droidContext = droidContext;
            LayoutInflaterHolder = layoutInflaterHolder;
        }

        public static IMvxAndroidBindingContext Current => _current != null && _current.Count > 0 ? _current.Peek() : null;

        public IMvxLayoutInflaterHolder LayoutInflaterHolder { get; set; }

        public View BindingInflate(int resourceId, ViewGroup viewGroup) => BindingInflate(resourceId, viewGroup, viewGroup != null);

        public virtual View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            var inflater = (LayoutInflaterHolder?.LayoutInflater ?? LayoutInflater.From(_droidContext)).CloneInContext(_droidContext);
            var factoryFactory = Mvx.IoCProvider.TryResolve<IMvxLayoutInflaterHolderFactoryFactory>(out var registered)
                ? registered : new MvxLayoutInflaterFactoryFactory();
            inflater.Factory2 = new BindingFactory(inflater, factoryFactory.Create(this));
            (_current ?? (_current = new Stack<IMvxAndroidBindingContext>())).Push(this);
            try
            {
                return inflater.Inflate(resourceId, viewGroup, attachToRoot);
            }
            finally
            {
                _current.Pop();
            }
        }

        private sealed class BindingFactory : Java.Lang.Object, LayoutInflater.IFactory2
        {
            private readonly LayoutInflater _inflater;
            private readonly IMvxLayoutInflaterHolderFactory _factory;

            public BindingFactory(LayoutInflater inflater, IMvxLayoutInflaterHolderFactory factory)
            {
                _inflater = inflater;
                _factory = factory;
            }

            public View OnCreateView(string name, Context context, IAttributeSet attrs) => OnCreateView(null, name, context, attrs);

            public View OnCreateView(View parent, string name, Context context, IAttributeSet attrs)
                => _factory.BindCreatedView(_inflater.CreateView(name, null, attrs), context, attrs);
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.Target
{
    public abstract class MvxAndroidTargetBinding : MvxConvertingTargetBinding
    {
        protected MvxAndroidTargetBinding(object target) : base(target)
        {
        }
    }

    /// <summary>A text view's Text; two-way on edit fields, where typing sets the source.</summary>
    public class MvxTextViewTextTargetBinding : MvxAndroidTargetBinding
    {
        private bool _subscribed;

        public MvxTextViewTextTargetBinding(TextView target) : base(target)
        {
        }

        protected TextView TextView => (TextView)Target;

        public override Type TargetType => typeof(string);

        public override MvxBindingMode DefaultMode => TextView is EditText ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay;

        public override void SubscribeToEvents()
        {
            if (_subscribed || TextView == null)
                return;
            TextView.AfterTextChanged += OnAfterTextChanged;
            _subscribed = true;
        }

        private void OnAfterTextChanged(object sender, global::Android.Text.AfterTextChangedEventArgs e)
        {
            if (!IsUpdatingTarget)
                FireValueChanged(TextView.Text);
        }

        protected override void SetValueImpl(object target, object value)
        {
            var text = value?.ToString() ?? "";
            if (((TextView)target).Text != text)
                ((TextView)target).Text = text;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && _subscribed && TextView != null)
                TextView.AfterTextChanged -= OnAfterTextChanged;
        }
    }

    /// <summary>A compound button's Checked, two-way.</summary>
    public class MvxCompoundButtonCheckedTargetBinding : MvxAndroidTargetBinding
    {
        private bool _subscribed;

        public MvxCompoundButtonCheckedTargetBinding(CompoundButton target) : base(target)
        {
        }

        private CompoundButton Button => (CompoundButton)Target;

        public override Type TargetType => typeof(bool);

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        public override void SubscribeToEvents()
        {
            if (_subscribed || Button == null)
                return;
            Button.CheckedChange += OnCheckedChange;
            _subscribed = true;
        }

        private void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (!IsUpdatingTarget)
                FireValueChanged(e.IsChecked);
        }

        protected override void SetValueImpl(object target, object value) => ((CompoundButton)target).Checked = value.ConvertToBoolean();

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && _subscribed && Button != null)
                Button.CheckedChange -= OnCheckedChange;
        }
    }

    /// <summary>A view's Click: a tap executes the bound command, and the view is enabled while the command can execute.</summary>
    public class MvxViewClickBinding : MvxAndroidTargetBinding
    {
        private ICommand _command;

        public MvxViewClickBinding(View view) : base(view) => view.Click += OnClick;

        protected View View => (View)Target;

        public override Type TargetType => typeof(ICommand);

        private void OnClick(object sender, EventArgs e)
        {
            if (_command != null && _command.CanExecute(null))
                _command.Execute(null);
        }

        protected override void SetValueImpl(object target, object value)
        {
            if (_command != null)
                _command.CanExecuteChanged -= OnCanExecuteChanged;
            _command = value as ICommand;
            if (_command != null)
                _command.CanExecuteChanged += OnCanExecuteChanged;
            RefreshEnabledState();
        }

        private void OnCanExecuteChanged(object sender, EventArgs e) => RefreshEnabledState();

        private void RefreshEnabledState()
        {
            if (View != null)
                View.Enabled = _command != null && _command.CanExecute(null);
        }

        protected override void Dispose(bool isDisposing)
        {
            if (!isDisposing)
                return;
            if (View != null)
                View.Click -= OnClick;
            if (_command != null)
                _command.CanExecuteChanged -= OnCanExecuteChanged;
        }
    }

    /// <summary>A seek bar's Progress, two-way: a change the user makes sets the source.</summary>
    public class MvxSeekBarProgressTargetBinding : MvxAndroidTargetBinding
    {
        private bool _subscribed;

        public MvxSeekBarProgressTargetBinding(SeekBar target) : base(target)
        {
        }

        private SeekBar SeekBar => (SeekBar)Target;

        public override Type TargetType => typeof(int);

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        public override void SubscribeToEvents()
        {
            if (_subscribed || SeekBar == null)
                return;
            SeekBar.ProgressChanged += OnProgressChanged;
            _subscribed = true;
        }

        private void OnProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            if (e.FromUser && !IsUpdatingTarget)
                FireValueChanged(e.Progress);
        }

        protected override void SetValueImpl(object target, object value) => ((SeekBar)target).Progress = (int)typeof(int).MakeSafeValue(value);

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && _subscribed && SeekBar != null)
                SeekBar.ProgressChanged -= OnProgressChanged;
        }
    }

    /// <summary>Base of the bindings that show or hide a view.</summary>
    public abstract class MvxBaseViewVisibleBinding : MvxAndroidTargetBinding
    {
        protected MvxBaseViewVisibleBinding(View target) : base(target)
        {
        }

        protected View View => (View)Target;

        public override Type TargetType => typeof(bool);
    }

    /// <summary>Visible: true shows the view, false makes it gone.</summary>
    public class MvxViewVisibleBinding : MvxBaseViewVisibleBinding
    {
        public MvxViewVisibleBinding(View target) : base(target)
        {
        }

        protected override void SetValueImpl(object target, object value)
            => ((View)target).Visibility = value.ConvertToBoolean() ? ViewStates.Visible : ViewStates.Gone;
    }
}

namespace MvvmCross.Platforms.Android.Binding
{
    /// <summary>The Android binding builder: the inflater factory and the Android targets.</summary>
    public class MvxAndroidBindingBuilder : MvxBindingBuilder
    {
        public override void DoRegistration()
        {
            base.DoRegistration();
            Mvx.IoCProvider.RegisterSingleton(CreateLayoutInflaterFactoryFactory());
        }

        protected virtual IMvxLayoutInflaterHolderFactoryFactory CreateLayoutInflaterFactoryFactory() => new MvxLayoutInflaterFactoryFactory();

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            base.FillTargetFactories(registry);
            // Only these five Android targets are added here, whereas MvvmCross's Android builder
            // registers many more target bindings for Android views and widgets.
            registry.RegisterCustomBindingFactory<TextView>("Text", view => new MvxTextViewTextTargetBinding(view));
            registry.RegisterCustomBindingFactory<CompoundButton>("Checked", view => new MvxCompoundButtonCheckedTargetBinding(view));
            registry.RegisterCustomBindingFactory<SeekBar>("Progress", view => new MvxSeekBarProgressTargetBinding(view));
            registry.RegisterCustomBindingFactory<View>("Visible", view => new MvxViewVisibleBinding(view));
            registry.RegisterCustomBindingFactory<View>("Click", view => new MvxViewClickBinding(view));
        }
    }
}
