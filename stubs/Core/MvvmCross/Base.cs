// Replaces MvvmCross.Base (the JSON converter interface, the main thread dispatcher),
// MvvmCross.Plugin.Json (the converter on Newtonsoft.Json) and MvvmCross.Core's string-to-type parser.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Core.MvxStringToTypeParser;
using Newtonsoft.Json;

namespace MvvmCross.Base
{
    public interface IMvxJsonConverter
    {
        T DeserializeObject<T>(string inputText);
        object DeserializeObject(Type type, string inputText);
        string SerializeObject(object toSerialise);
    }

    public interface IMvxMainThreadAsyncDispatcher
    {
        Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true);
        Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true);
        bool IsOnMainThread { get; }
    }

    /// <summary>Runs work through Xamarin.Essentials.MainThread, whose dispatcher the platform may set.</summary>
    public class MvxMainThreadAsyncDispatcher : IMvxMainThreadAsyncDispatcher
    {
        public bool IsOnMainThread => Xamarin.Essentials.MainThread.IsMainThread;

        public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
            => ExecuteOnMainThreadAsync(() => { action(); return Task.CompletedTask; }, maskExceptions);

        public async Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true)
        {
            // With maskExceptions set, an exception from the action is swallowed here without any
            // log. MvvmCross logs the exceptions it masks.
            try
            {
                await Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(action);
            }
            catch (Exception) when (maskExceptions)
            {
            }
        }
    }
}

namespace MvvmCross.Plugin.Json
{
    using MvvmCross.Base;

    public class MvxJsonConverter : IMvxJsonConverter
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateFormatHandling = DateFormatHandling.IsoDateFormat
        };

        public T DeserializeObject<T>(string inputText) => JsonConvert.DeserializeObject<T>(inputText, Settings);

        public object DeserializeObject(Type type, string inputText) => JsonConvert.DeserializeObject(inputText, type, Settings);

        public string SerializeObject(object toSerialise) => JsonConvert.SerializeObject(toSerialise, Formatting.None, Settings);
    }
}

namespace MvvmCross.Core
{
    public static class MvxSimplePropertyDictionaryExtensions
    {
        /// <summary>The object's readable public properties that hold a value, as text.</summary>
        public static IDictionary<string, string> ToSimplePropertyDictionary(this object input)
        {
            var dictionary = new Dictionary<string, string>();
            foreach (var property in input.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var value = property.CanRead && property.GetIndexParameters().Length == 0 ? property.GetValue(input) : null;
                if (value != null)
                    dictionary[property.Name] = System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return dictionary;
        }

        /// <summary>
        /// Builds an object of the given type from such a dictionary: each writable property named in it is set from its text.
        /// </summary>
        public static object Read(this IDictionary<string, string> data, Type type)
        {
            var result = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanWrite && data.TryGetValue(property.Name, out var text))
                {
                    var targetType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    property.SetValue(result, targetType.IsEnum
                        ? Enum.Parse(targetType, text)
                        : System.Convert.ChangeType(text, targetType, CultureInfo.InvariantCulture));
                }
            }
            return result;
        }
    }

    public interface IMvxStringToTypeParser
    {
        IDictionary<Type, IParser> TypeParsers { get; }
        bool TypeSupported(Type targetType);
        object ReadValue(Type targetType, string input, string fieldOrParameterName);
    }
}

namespace MvvmCross.Core.MvxStringToTypeParser
{
    using MvvmCross.Core;

    public interface IParser
    {
        object ReadValue(Type type, string input, string fieldOrParameterName);
    }

    /// <summary>A parser for one type: TryParse gives the value, or the type's fallback on failure.</summary>
    public abstract class ValueParser : IParser
    {
        protected abstract bool TryParse(string input, out object result);

        public object ReadValue(Type type, string input, string fieldOrParameterName)
        {
            TryParse(input, out var result);
            return result;
        }
    }

    public class StringParser : IParser
    {
        public object ReadValue(Type type, string input, string fieldOrParameterName) => input;
    }

    public class ConvertParser : IParser
    {
        public object ReadValue(Type type, string input, string fieldOrParameterName)
            => System.Convert.ChangeType(input, type, CultureInfo.InvariantCulture);
    }

    /// <summary>Reads text as a value of the requested type, with one parser per type.</summary>
    public class StringToTypeParser : IMvxStringToTypeParser
    {
        /// <summary>
        /// Only these five types have parsers here, and TypeSupported is false for every other
        /// type. MvvmCross's parser also reads enums, Guid, decimal, DateTime and the other numeric
        /// types.
        /// </summary>
        public IDictionary<Type, IParser> TypeParsers { get; } = new Dictionary<Type, IParser>
        {
            { typeof(string), new StringParser() },
            { typeof(int), new ConvertParser() },
            { typeof(long), new ConvertParser() },
            { typeof(double), new ConvertParser() },
            { typeof(bool), new ConvertParser() }
        };

        public bool TypeSupported(Type targetType) => TypeParsers.ContainsKey(targetType);

        public object ReadValue(Type targetType, string input, string fieldOrParameterName)
            => TypeParsers.TryGetValue(targetType, out var parser)
                ? parser.ReadValue(targetType, input, fieldOrParameterName)
                : throw new NotSupportedException($"No parser for {targetType.Name} ({fieldOrParameterName})");
    }
}
