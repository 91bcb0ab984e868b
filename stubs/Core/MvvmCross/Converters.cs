// Replaces MvvmCross's value converters and combiners (MvvmCross.Converters, MvvmCross.Binding.Combiners,
// MvvmCross.Binding.Bindings.SourceSteps, MvvmCross.Binding.ValueConverters, MvvmCross.UI,
// MvvmCross.Plugin.Visibility): the converter bases, the registries the setup fills by name, the
// combiner base and the source steps it reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using MvvmCross.Binding.Bindings.SourceSteps;
using MvvmCross.Converters;
using MvvmCross.UI;

namespace MvvmCross.Converters
{
    public static class MvxBindingConstant
    {
        public static readonly object UnsetValue = new object();
    }

    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter : IMvxValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => MvxBindingConstant.UnsetValue;

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => MvxBindingConstant.UnsetValue;
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        /// <summary>
        /// A value that is not a TFrom throws InvalidCastException here, and an unoverridden typed
        /// Convert throws NotImplementedException; MvvmCross catches such failures and returns
        /// MvxBindingConstant.UnsetValue instead.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Convert(value == null ? default : (TFrom)value, targetType, parameter, culture);

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();

        /// <summary>
        /// Same as Convert: a wrong type or an unoverridden typed ConvertBack throws here, where
        /// MvvmCross returns UnsetValue.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => ConvertBack(value == null ? default : (TTo)value, targetType, parameter, culture);

        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }

    public abstract class MvxValueConverter<TFrom> : MvxValueConverter<TFrom, object>
    {
    }

    /// <summary>Converters by name, as bindings name them.</summary>
    public interface IMvxValueConverterRegistry
    {
        void AddOrOverwrite(string name, IMvxValueConverter converter);
        IMvxValueConverter Find(string converterName);
    }

    public class MvxValueConverterRegistry : IMvxValueConverterRegistry
    {
        private readonly Dictionary<string, IMvxValueConverter> _converters = new Dictionary<string, IMvxValueConverter>();

        public void AddOrOverwrite(string name, IMvxValueConverter converter) => _converters[name] = converter;

        public IMvxValueConverter Find(string converterName)
            => converterName != null && _converters.TryGetValue(converterName, out var converter) ? converter : null;

        /// <summary>
        /// Registers every concrete converter of the assembly that has a parameterless constructor,
        /// under its class name less "ValueConverter" or "Converter" (LanguageVisibilityConverter as
        /// "LanguageVisibility").
        /// </summary>
        public void Fill(Assembly assembly)
        {
            foreach (var type in MvxRegistryFiller.Creatable<IMvxValueConverter>(assembly))
                AddOrOverwrite(MvxRegistryFiller.Name(type, "ValueConverter", "Converter"), (IMvxValueConverter)Activator.CreateInstance(type));
        }
    }

    internal static class MvxRegistryFiller
    {
        public static IEnumerable<Type> Creatable<T>(Assembly assembly)
            => assembly.GetTypes().Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract
                                              && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null);

        public static string Name(Type type, params string[] suffixes)
        {
            var suffix = suffixes.FirstOrDefault(s => type.Name.EndsWith(s, StringComparison.Ordinal) && type.Name.Length > s.Length);
            return suffix == null ? type.Name : type.Name.Substring(0, type.Name.Length - suffix.Length);
        }
    }
}

namespace MvvmCross.UI
{
    public enum MvxVisibility
    {
        Visible,
        Hidden,
        Collapsed
    }

    /// <summary>What a platform registers to turn MvxVisibility into its own visibility value.</summary>
    public interface IMvxNativeVisibility
    {
        object ToNative(MvxVisibility visibility);
    }
}

namespace MvvmCross.Plugin.Visibility
{
    /// <summary>
    /// Converts to MvxVisibility, or to the platform's value when an IMvxNativeVisibility is
    /// registered.
    /// </summary>
    public abstract class MvxBaseVisibilityValueConverter : MvxValueConverter
    {
        protected abstract MvxVisibility Convert(object value, object parameter, CultureInfo culture);

        public sealed override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var visibility = Convert(value, parameter, culture);
            return Mvx.IoCProvider.TryResolve<IMvxNativeVisibility>(out var native) ? native.ToNative(visibility) : visibility;
        }
    }
}

namespace MvvmCross.Binding.ValueConverters
{
    /// <summary>A command that always executes the wrapped command with a fixed parameter.</summary>
    public class MvxWrappingCommand : ICommand
    {
        private readonly ICommand _wrapped;
        private readonly object _commandParameterOverride;

        public MvxWrappingCommand(ICommand wrapped, object commandParameterOverride)
        {
            _wrapped = wrapped;
            _commandParameterOverride = commandParameterOverride;
        }

        public event EventHandler CanExecuteChanged
        {
            add { if (_wrapped != null) _wrapped.CanExecuteChanged += value; }
            remove { if (_wrapped != null) _wrapped.CanExecuteChanged -= value; }
        }

        public bool CanExecute(object parameter) => _wrapped != null && _wrapped.CanExecute(_commandParameterOverride);

        public void Execute(object parameter) => _wrapped?.Execute(_commandParameterOverride);
    }
}

namespace MvvmCross.Binding.Bindings.SourceSteps
{
    /// <summary>One source of a combined binding: its current value.</summary>
    public interface IMvxSourceStep
    {
        object GetValue();
        void SetValue(object value);
    }
}

namespace MvvmCross.Binding.Combiners
{
    public interface IMvxValueCombiner
    {
        bool TryGetValue(IEnumerable<IMvxSourceStep> steps, out object value);
        void SetValue(IEnumerable<IMvxSourceStep> steps, object value);
    }

    public abstract class MvxValueCombiner : IMvxValueCombiner
    {
        public virtual bool TryGetValue(IEnumerable<IMvxSourceStep> steps, out object value)
        {
            value = MvxBindingConstant.UnsetValue;
            return false;
        }

        public virtual void SetValue(IEnumerable<IMvxSourceStep> steps, object value)
        {
        }
    }

    public interface IMvxValueCombinerRegistry
    {
        void AddOrOverwrite(string name, IMvxValueCombiner combiner);
        IMvxValueCombiner Find(string combinerName);
    }

    public class MvxValueCombinerRegistry : IMvxValueCombinerRegistry
    {
        private readonly Dictionary<string, IMvxValueCombiner> _combiners = new Dictionary<string, IMvxValueCombiner>();

        public void AddOrOverwrite(string name, IMvxValueCombiner combiner) => _combiners[name] = combiner;

        public IMvxValueCombiner Find(string combinerName)
            => combinerName != null && _combiners.TryGetValue(combinerName, out var combiner) ? combiner : null;

        /// <summary>Registers the assembly's combiners under their class name less "ValueCombiner".</summary>
        public void Fill(Assembly assembly)
        {
            foreach (var type in MvxRegistryFiller.Creatable<IMvxValueCombiner>(assembly))
                AddOrOverwrite(MvxRegistryFiller.Name(type, "ValueCombiner"), (IMvxValueCombiner)Activator.CreateInstance(type));
        }
    }
}
