// Replaces MvvmCross's platform-neutral data binding (MvvmCross.Binding, .Bindings, .Bindings.Target,
// .Bindings.Target.Construction, .BindingContext, .Extensions): binding modes, the parser of binding
// text ("Target Source, Converter=X, ConverterParameter=Y, Mode=TwoWay; Target2 Conv(Path)"), source
// paths that follow INotifyPropertyChanged along dotted paths, target bindings and their registry by
// name and target type, the binding builder, and a binding context whose DataContext feeds every
// binding made in it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.Combiners;
using MvvmCross.Binding.ValueConverters;
using MvvmCross.Converters;

namespace MvvmCross.Binding
{
    public enum MvxBindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneTime,
        OneWayToSource
    }

    /// <summary>Registers the binding registries in the container, each filled by the overridable Fill methods.</summary>
    public class MvxBindingBuilder
    {
        /// <summary>
        /// Only the four registries are registered here, and the Fill methods do nothing unless a
        /// subclass overrides them. MvvmCross's builder also registers its binding parsers, its
        /// source binding factories and its binder.
        /// </summary>
        public virtual void DoRegistration()
        {
            var ioc = Mvx.IoCProvider;
            if (!ioc.CanResolve<IMvxValueConverterRegistry>())
                ioc.RegisterSingleton<IMvxValueConverterRegistry>(new MvxValueConverterRegistry());
            var combiners = new MvxValueCombinerRegistry();
            FillValueCombiners(combiners);
            ioc.RegisterSingleton<IMvxValueCombinerRegistry>(combiners);
            var names = new MvxBindingNameRegistry();
            FillDefaultBindingNames(names);
            ioc.RegisterSingleton<IMvxBindingNameRegistry>(names);
            var targets = new MvxTargetBindingFactoryRegistry();
            FillTargetFactories(targets);
            ioc.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(targets);
        }

        protected virtual void FillValueCombiners(IMvxValueCombinerRegistry registry)
        {
        }

        protected virtual void FillDefaultBindingNames(IMvxBindingNameRegistry registry)
        {
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }
    }
}

namespace MvvmCross.Binding.Extensions
{
    public static class MvxBindingExtensions
    {
        public static int Count(this System.Collections.IEnumerable enumerable) => enumerable.Cast<object>().Count();

        /// <summary>Truthiness as bindings see it: false for null, false, 0, empty text and empty lists.</summary>
        public static bool ConvertToBoolean(this object value)
        {
            switch (value)
            {
                case null: return false;
                case bool b: return b;
                case string s: return s.Length > 0;
                case System.Collections.ICollection c: return c.Count > 0;
                case IConvertible c when value.GetType().IsPrimitive || value is decimal: return c.ToDecimal(CultureInfo.InvariantCulture) != 0;
                default: return true;
            }
        }

        /// <summary>The value made fit for a target of the given type (text from any value, numbers from text).</summary>
        public static object MakeSafeValue(this Type targetType, object value)
        {
            if (targetType == typeof(object) || value == null && !targetType.IsValueType)
                return value;
            if (value == null)
                return Activator.CreateInstance(targetType);
            if (targetType.IsInstanceOfType(value))
                return value;
            if (targetType == typeof(string))
                return value.ToString();
            var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (underlying == typeof(bool))
                return value.ConvertToBoolean();
            try
            {
                return underlying.IsEnum ? Enum.Parse(underlying, value.ToString()) : System.Convert.ChangeType(value, underlying, CultureInfo.CurrentCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                return targetType.IsValueType ? Activator.CreateInstance(targetType) : null;
            }
        }
    }
}

namespace MvvmCross.Binding.Bindings.Target
{
    public class MvxTargetChangedEventArgs : EventArgs
    {
        public MvxTargetChangedEventArgs(object value) => Value = value;

        public object Value { get; }
    }

    public interface IMvxTargetBinding : IDisposable
    {
        Type TargetType { get; }
        MvxBindingMode DefaultMode { get; }
        void SubscribeToEvents();
        void SetValue(object value);
        event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
    }

    public abstract class MvxTargetBinding : IMvxTargetBinding
    {
        /// <summary>
        /// The target is held by a strong reference until Dispose clears it. MvvmCross's target
        /// bindings hold their target through a WeakReference.
        /// </summary>
        protected MvxTargetBinding(object target) => Target = target;

        public object Target { get; private set; }

        public virtual Type TargetType => typeof(object);

        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        public virtual void SubscribeToEvents()
        {
        }

        public abstract void SetValue(object value);

        protected void FireValueChanged(object newValue) => ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(newValue));

        public void Dispose()
        {
            Dispose(true);
            Target = null;
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }

    /// <summary>Sets the target through SetValueImpl; a value set while one is being set is dropped.</summary>
    public abstract class MvxConvertingTargetBinding : MvxTargetBinding
    {
        private bool _isUpdatingTarget;

        protected MvxConvertingTargetBinding(object target) : base(target)
        {
        }

        public override void SetValue(object value)
        {
            var target = Target;
            if (target == null || _isUpdatingTarget)
                return;
            _isUpdatingTarget = true;
            try
            {
                SetValueImpl(target, value);
            }
            finally
            {
                _isUpdatingTarget = false;
            }
        }

        protected virtual void SetValueImpl(object target, object value)
        {
        }

        protected bool IsUpdatingTarget => _isUpdatingTarget;
    }

    /// <summary>The default target: a public property of that name, set with the value made safe for its type.</summary>
    public class MvxPropertyInfoTargetBinding : MvxConvertingTargetBinding
    {
        public MvxPropertyInfoTargetBinding(object target, PropertyInfo property) : base(target) => Property = property;

        public PropertyInfo Property { get; }

        public override Type TargetType => Property.PropertyType;

        protected override void SetValueImpl(object target, object value)
            => Property.SetValue(target, Extensions.MvxBindingExtensions.MakeSafeValue(Property.PropertyType, value));
    }

    /// <summary>The default target for an event (Click, ...): raising it executes the bound command.</summary>
    public class MvxEventCommandTargetBinding : MvxTargetBinding
    {
        private readonly EventInfo _event;
        private readonly Delegate _handler;
        private ICommand _command;

        public MvxEventCommandTargetBinding(object target, EventInfo eventInfo) : base(target)
        {
            _event = eventInfo;
            // A plain delegate to OnEvent (its arguments taken as object and EventArgs), so a tap's
            // call stack holds only methods of declared types, as on a device.
            _handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, typeof(MvxEventCommandTargetBinding).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance));
            _event.AddEventHandler(target, _handler);
        }

        public override Type TargetType => typeof(ICommand);

        private void OnEvent(object sender, EventArgs e)
        {
            if (_command != null && _command.CanExecute(null))
                _command.Execute(null);
        }

        public override void SetValue(object value) => _command = value as ICommand;

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && Target != null)
                _event.RemoveEventHandler(Target, _handler);
        }
    }
}

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxTargetBindingFactoryRegistry
    {
        void RegisterCustomBindingFactory<TTarget>(string name, Func<TTarget, IMvxTargetBinding> factory) where TTarget : class;
        bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding);
    }

    /// <summary>
    /// Finds the target binding for a target object and a name: the factory registered for that
    /// name on the nearest type of the target (the latest registered wins), else a property of
    /// that name, else an event of that name bound to a command.
    /// </summary>
    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly List<(Type Type, string Name, Func<object, IMvxTargetBinding> Factory)> _factories
            = new List<(Type, string, Func<object, IMvxTargetBinding>)>();

        public void RegisterCustomBindingFactory<TTarget>(string name, Func<TTarget, IMvxTargetBinding> factory) where TTarget : class
            => _factories.Add((typeof(TTarget), name, target => factory((TTarget)target)));

        public bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding)
        {
            binding = null;
            if (target == null || string.IsNullOrEmpty(targetName))
                return false;
            var type = target.GetType();
            var factory = _factories
                .Select((f, index) => (f, index))
                .Where(x => x.f.Name == targetName && x.f.Type.IsAssignableFrom(type))
                .OrderBy(x => Distance(type, x.f.Type)).ThenByDescending(x => x.index)
                .Select(x => x.f.Factory).FirstOrDefault();
            if (factory != null)
            {
                binding = factory(target);
                return binding != null;
            }
            var property = type.GetProperty(targetName, BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.CanWrite)
            {
                binding = new MvxPropertyInfoTargetBinding(target, property);
                return true;
            }
            var eventInfo = type.GetEvent(targetName, BindingFlags.Public | BindingFlags.Instance);
            if (eventInfo != null)
            {
                binding = new MvxEventCommandTargetBinding(target, eventInfo);
                return true;
            }
            return false;
        }

        private static int Distance(Type type, Type registered)
        {
            if (registered.IsInterface)
                return 1000;
            var distance = 0;
            for (var t = type; t != null && t != registered; t = t.BaseType)
                distance++;
            return distance;
        }
    }
}

namespace MvvmCross.Binding.Bindings
{
    /// <summary>One binding of the binding text.</summary>
    public class MvxBindingDescription
    {
        public string TargetName { get; set; }
        public string SourcePath { get; set; }
        public string Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object FallbackValue { get; set; }
        public MvxBindingMode Mode { get; set; }
        public bool HasCommandParameter { get; set; }
        public object CommandParameter { get; set; }

        public override string ToString() => $"{TargetName} {SourcePath}";

        /// <summary>
        /// Parses "Target Source[, Key=Value]...; Target2 ..." where Source is a (dotted) path or
        /// Converter(Path[, Parameter]) and the keys are Converter, ConverterParameter,
        /// CommandParameter, FallbackValue and Mode.
        /// </summary>
        public static IList<MvxBindingDescription> Parse(string text)
        {
            var result = new List<MvxBindingDescription>();
            foreach (var part in Split(text ?? "", ';'))
            {
                var trimmed = part.Trim();
                if (trimmed.Length == 0)
                    continue;
                var space = trimmed.IndexOfAny(new[] { ' ', '\t', '\n', '\r' });
                var description = new MvxBindingDescription
                {
                    TargetName = space < 0 ? trimmed : trimmed.Substring(0, space)
                };
                var rest = space < 0 ? "" : trimmed.Substring(space + 1).Trim();
                var pieces = Split(rest, ',').Select(p => p.Trim()).ToList();
                var first = true;
                foreach (var piece in pieces)
                {
                    var equals = IndexOutside(piece, '=');
                    if (first && equals < 0)
                        ReadSource(description, piece);
                    else if (equals > 0)
                        ReadKey(description, piece.Substring(0, equals).Trim(), piece.Substring(equals + 1).Trim());
                    first = false;
                }
                result.Add(description);
            }
            return result;
        }

        private static void ReadSource(MvxBindingDescription description, string source)
        {
            var open = source.IndexOf('(');
            if (open > 0 && source.EndsWith(")", StringComparison.Ordinal))
            {
                description.Converter = source.Substring(0, open).Trim();
                var args = Split(source.Substring(open + 1, source.Length - open - 2), ',').Select(a => a.Trim()).ToList();
                description.SourcePath = args.Count > 0 ? args[0] : "";
                if (args.Count > 1)
                    description.ConverterParameter = ReadValue(args[1]);
            }
            else
            {
                description.SourcePath = source;
            }
        }

        private static void ReadKey(MvxBindingDescription description, string key, string value)
        {
            switch (key)
            {
                case "Converter": description.Converter = value; break;
                case "ConverterParameter": description.ConverterParameter = ReadValue(value); break;
                case "FallbackValue": description.FallbackValue = ReadValue(value); break;
                case "Mode": description.Mode = (MvxBindingMode)Enum.Parse(typeof(MvxBindingMode), value, true); break;
                case "CommandParameter":
                    description.HasCommandParameter = true;
                    description.CommandParameter = ReadValue(value);
                    break;
            }
        }

        private static object ReadValue(string value)
        {
            if (value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
                return value.Substring(1, value.Length - 2);
            if (bool.TryParse(value, out var b))
                return b;
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l))
                return l;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                return d;
            return value == "null" ? null : value;
        }

        private static int IndexOutside(string text, char c)
        {
            char quote = '\0';
            var depth = 0;
            for (var i = 0; i < text.Length; i++)
            {
                var ch = text[i];
                if (quote != '\0') { if (ch == quote) quote = '\0'; continue; }
                if (ch == '\'' || ch == '"') quote = ch;
                else if (ch == '(') depth++;
                else if (ch == ')') depth--;
                else if (ch == c && depth == 0) return i;
            }
            return -1;
        }

        private static IEnumerable<string> Split(string text, char separator)
        {
            var rest = text;
            int index;
            while ((index = IndexOutside(rest, separator)) >= 0)
            {
                yield return rest.Substring(0, index);
                rest = rest.Substring(index + 1);
            }
            yield return rest;
        }
    }

    /// <summary>
    /// A dotted property path on a source object; Changed is raised when any object along the path
    /// raises PropertyChanged for its step (or for all properties).
    /// </summary>
    public sealed class MvxSourcePath : IDisposable
    {
        private readonly string[] _steps;
        private readonly List<INotifyPropertyChanged> _subscribed = new List<INotifyPropertyChanged>();
        private object _source;

        /// <summary>
        /// Each step is read as a plain public property name from a split on dots. MvvmCross source
        /// paths also take indexed steps such as Items[0], which this path cannot read.
        /// </summary>
        public MvxSourcePath(object source, string path)
        {
            _steps = string.IsNullOrWhiteSpace(path) || path.Trim() == "." ? new string[0] : path.Trim().Split('.');
            _source = source;
            Subscribe();
        }

        public event EventHandler Changed;

        public object GetValue()
        {
            var current = _source;
            foreach (var step in _steps)
            {
                if (current == null)
                    return MvxBindingConstant.UnsetValue;
                var property = current.GetType().GetProperty(step, BindingFlags.Public | BindingFlags.Instance);
                if (property == null)
                    return MvxBindingConstant.UnsetValue;
                current = property.GetValue(current);
            }
            return current;
        }

        public Type ValueType
        {
            get
            {
                var owner = Owner();
                return owner == null || _steps.Length == 0 ? typeof(object)
                    : owner.GetType().GetProperty(_steps[_steps.Length - 1])?.PropertyType ?? typeof(object);
            }
        }

        public void SetValue(object value)
        {
            var owner = Owner();
            if (owner == null || _steps.Length == 0)
                return;
            var property = owner.GetType().GetProperty(_steps[_steps.Length - 1], BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.CanWrite)
                property.SetValue(owner, Extensions.MvxBindingExtensions.MakeSafeValue(property.PropertyType, value));
        }

        private object Owner()
        {
            var current = _source;
            for (var i = 0; i < _steps.Length - 1 && current != null; i++)
                current = current.GetType().GetProperty(_steps[i])?.GetValue(current);
            return current;
        }

        private void Subscribe()
        {
            var current = _source;
            for (var i = 0; i < _steps.Length && current != null; i++)
            {
                if (current is INotifyPropertyChanged notifying)
                    notifying.PropertyChanged += OnPropertyChanged;
                _subscribed.Add(current as INotifyPropertyChanged);
                current = current.GetType().GetProperty(_steps[i], BindingFlags.Public | BindingFlags.Instance)?.GetValue(current);
            }
        }

        private void Unsubscribe()
        {
            foreach (var notifying in _subscribed.Where(n => n != null))
                notifying.PropertyChanged -= OnPropertyChanged;
            _subscribed.Clear();
        }

        /// <summary>A source may change on any thread, while the view disposes the path on the main thread.</summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            lock (_subscribed)
            {
                var index = _subscribed.IndexOf((INotifyPropertyChanged)sender);
                if (index < 0 || !string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != _steps[index])
                    return;
                Unsubscribe();
                Subscribe();
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            lock (_subscribed)
            {
                Unsubscribe();
                _source = null;
            }
        }
    }

    /// <summary>One source path joined to one target binding through an optional converter, in the binding's mode.</summary>
    public class MvxFullBinding : IDisposable
    {
        private readonly MvxBindingDescription _description;
        private readonly IMvxTargetBinding _target;
        private readonly IMvxValueConverter _converter;
        private readonly MvxBindingMode _mode;
        private MvxSourcePath _source;
        private bool _updatingSource;

        public MvxFullBinding(object dataContext, IMvxTargetBinding target, MvxBindingDescription description, IMvxValueConverter converter)
        {
            _description = description;
            _target = target;
            _converter = converter;
            _mode = description.Mode == MvxBindingMode.Default ? target.DefaultMode : description.Mode;
            if (_mode == MvxBindingMode.TwoWay || _mode == MvxBindingMode.OneWayToSource)
            {
                target.SubscribeToEvents();
                target.ValueChanged += OnTargetChanged;
            }
            DataContext = dataContext;
        }

        public object DataContext
        {
            set
            {
                if (_source != null)
                {
                    _source.Changed -= OnSourceChanged;
                    _source.Dispose();
                }
                _source = new MvxSourcePath(value, _description.SourcePath);
                if (_mode == MvxBindingMode.OneWay || _mode == MvxBindingMode.TwoWay)
                    _source.Changed += OnSourceChanged;
                if (_mode != MvxBindingMode.OneWayToSource)
                    UpdateTarget();
            }
        }

        /// <summary>The view changes on the main thread, unless the binding has a new source or is disposed by then.</summary>
        private void OnSourceChanged(object sender, EventArgs e)
        {
            if (!_updatingSource)
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (_source == sender)
                        UpdateTarget();
                });
        }

        private void UpdateTarget()
        {
            var value = _source.GetValue();
            if (value != MvxBindingConstant.UnsetValue && _converter != null)
                value = _converter.Convert(value, _target.TargetType, _description.ConverterParameter, CultureInfo.CurrentUICulture);
            if (value == MvxBindingConstant.UnsetValue)
                value = _description.FallbackValue;
            if (_description.HasCommandParameter && value is ICommand command)
                value = new MvxWrappingCommand(command, _description.CommandParameter);
            _target.SetValue(value);
        }

        private void OnTargetChanged(object sender, MvxTargetChangedEventArgs e)
        {
            var value = e.Value;
            if (_converter != null)
                value = _converter.ConvertBack(value, _source.ValueType, _description.ConverterParameter, CultureInfo.CurrentUICulture);
            if (value == MvxBindingConstant.UnsetValue)
                return;
            _updatingSource = true;
            try
            {
                _source.SetValue(value);
            }
            finally
            {
                _updatingSource = false;
            }
        }

        public void Dispose()
        {
            _target.ValueChanged -= OnTargetChanged;
            _target.Dispose();
            _source?.Dispose();
            _source = null;
        }
    }
}

namespace MvvmCross.Binding.BindingContext
{
    /// <summary>Default binding names by target type, for binding text that names no target.</summary>
    public interface IMvxBindingNameRegistry
    {
        void AddOrOverwrite(Type type, string name);
        bool TryGetDefaultName(Type type, out string name);
    }

    public class MvxBindingNameRegistry : IMvxBindingNameRegistry
    {
        private readonly Dictionary<Type, string> _names = new Dictionary<Type, string>();

        public void AddOrOverwrite(Type type, string name) => _names[type] = name;

        public bool TryGetDefaultName(Type type, out string name)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (_names.TryGetValue(t, out name))
                    return true;
            name = null;
            return false;
        }
    }

    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
        event EventHandler DataContextChanged;
        void AddBindings(object target, string bindingText);
        void AddBinding(object target, MvxBindingDescription description);
        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    /// <summary>Holds the bindings made for its views; a new DataContext goes to every one of them.</summary>
    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<MvxFullBinding> _bindings = new List<MvxFullBinding>();
        private object _dataContext;

        public MvxBindingContext(object dataContext = null) => _dataContext = dataContext;

        public event EventHandler DataContextChanged;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                if (ReferenceEquals(_dataContext, value))
                    return;
                _dataContext = value;
                foreach (var binding in _bindings.ToList())
                    binding.DataContext = value;
                DataContextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Binds the target as the text says; a binding whose target or converter can't be found is skipped with a message.</summary>
        public void AddBindings(object target, string bindingText)
        {
            foreach (var description in MvxBindingDescription.Parse(bindingText))
            {
                if (string.IsNullOrEmpty(description.SourcePath) && Mvx.IoCProvider.TryResolve<IMvxBindingNameRegistry>(out var names)
                    && names.TryGetDefaultName(target.GetType(), out var defaultName))
                {
                    description.SourcePath = description.TargetName;
                    description.TargetName = defaultName;
                }
                AddBinding(target, description);
            }
        }

        public void AddBinding(object target, MvxBindingDescription description)
        {
            if (!Mvx.IoCProvider.Resolve<IMvxTargetBindingFactoryRegistry>().TryCreateBinding(target, description.TargetName, out var targetBinding))
            {
                Console.Error.WriteLine($"MvxBind: no target {description.TargetName} on {target.GetType().Name}");
                return;
            }
            IMvxValueConverter converter = null;
            if (description.Converter != null
                && (!Mvx.IoCProvider.TryResolve<IMvxValueConverterRegistry>(out var converters) || (converter = converters.Find(description.Converter)) == null))
                Console.Error.WriteLine($"MvxBind: no value converter {description.Converter}");
            _bindings.Add(new MvxFullBinding(_dataContext, targetBinding, description, converter));
        }

        public void ClearAllBindings()
        {
            foreach (var binding in _bindings)
                binding.Dispose();
            _bindings.Clear();
        }
    }
}

namespace MvvmCross.Binding.BindingContext
{
    using System.Linq.Expressions;

    /// <summary>Bindings written in code: Bind(target).For(t => t.Property).To(vm => vm.Path).WithConversion(name), then Apply.</summary>
    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource>
    {
        private readonly IMvxBindingContext _context;
        private readonly List<Action> _pending = new List<Action>();

        public MvxFluentBindingDescriptionSet(IMvxBindingContext context) => _context = context;

        public MvxFluentBindingDescription<TTarget, TSource> Bind<TTarget>(TTarget target) where TTarget : class
        {
            var description = new MvxFluentBindingDescription<TTarget, TSource>(Apply, target);
            _pending.Add(() => _context.AddBinding(target, description.Description));
            return description;
        }

        public void Apply()
        {
            foreach (var pending in _pending)
                pending();
            _pending.Clear();
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource> where TTarget : class
    {
        private readonly Action _applySet;

        internal MvxFluentBindingDescription(Action applySet, TTarget target)
        {
            _applySet = applySet;
            Description.TargetName = MvxBindingNameRegistryHelper.DefaultName(target);
        }

        internal MvxBindingDescription Description { get; } = new MvxBindingDescription();

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
        {
            Description.TargetName = Path(targetProperty.Body);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty)
        {
            Description.SourcePath = Path(sourceProperty.Body);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(string converterName, object converterParameter = null)
        {
            Description.Converter = converterName;
            Description.ConverterParameter = converterParameter;
            return this;
        }

        /// <summary>
        /// TwoWay is the only mode setter offered here. MvvmCross's fluent description also has
        /// OneWay, OneTime, WithFallback and CommandParameter.
        /// </summary>
        public MvxFluentBindingDescription<TTarget, TSource> TwoWay()
        {
            Description.Mode = MvxBindingMode.TwoWay;
            return this;
        }

        public void Apply() => _applySet();

        private static string Path(Expression expression)
        {
            var names = new List<string>();
            while (expression is UnaryExpression unary)
                expression = unary.Operand;
            while (expression is MemberExpression member)
            {
                names.Insert(0, member.Member.Name);
                expression = member.Expression;
            }
            return string.Join(".", names);
        }
    }

    internal static class MvxBindingNameRegistryHelper
    {
        public static string DefaultName(object target)
            => Mvx.IoCProvider.TryResolve<IMvxBindingNameRegistry>(out var names) && names.TryGetDefaultName(target.GetType(), out var name) ? name : null;
    }
}
