/*
 * Helpers on general objects and sequences. They check attributes, strip a configured store-name
 * prefix from a property through reflection, and order or group items so those with blank keys
 * come first. They also trim trailing colons from option group texts in place and select or
 * flatten payment and menu options. The grouping and ordering helpers treat a null sequence as
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using AppCore.Configuration;
using AppCore.ViewModels.Adapters.Checkout;
using MvvmCross.ViewModels;
using MibeRex.Entities;

namespace AppCore.Extensions
{
    public static class ObjectExtensions
    {
        public static bool HasAttribute<TAttribute>(this object caller)
            where TAttribute : System.Attribute
        {
            // The inherit flag is true, so attributes declared on base classes also count.
            return caller.GetType().GetTypeInfo().IsDefined(typeof(TAttribute), true);
        }

        public static void ProcessRestaurantName<T>(this T obj, IAppConfiguration configuration, Expression<System.Func<T, string>> name)
        {
            if (string.IsNullOrWhiteSpace(configuration.StoreNamePrefix))
                return;

            // Only a plain property access such as x => x.Name is handled; any other expression,
            // or a field, leaves the object unchanged.
            if (!(name.Body is MemberExpression memberExpression))
                return;

            if (!(memberExpression.Member is PropertyInfo property))
                return;

            // With prefix "Cafe" and value "CAFE Main St", the lowercased prefix plus a space
            // ("cafe ") matches case-insensitively and the property becomes "Main St".
            var prefix = $"{configuration.StoreNamePrefix.ToLower()} ";
            var value = (string)property.GetValue(obj);
            if (value.ToLower().StartsWith(prefix))
                property.SetValue(obj, value.Substring(prefix.Length));
        }

        public static ILookup<string, T> GroupWithEmptyKeysFirst<T>(this IEnumerable<T> items, System.Func<T, string> keySelector)
        {
            // Ordering by the blank flag descending puts blank keys first, and ToLookup keeps
            // groups in order of first appearance, so the blank group comes first. Keys are
            // trimmed and null is read as empty, so " " and null share the "" group.
            return (items ?? Enumerable.Empty<T>())
                .OrderByDescending(i => string.IsNullOrWhiteSpace(keySelector(i)))
                .ToLookup(i => (keySelector(i) ?? string.Empty).Trim());
        }

        public static IEnumerable<T> OrderWithEmptyKeysFirst<T>(this IEnumerable<T> items, System.Func<T, string> keySelector)
        {
            // Sorting is stable, so items keep their relative order within the blank and non-blank
            // parts.
            return (items ?? Enumerable.Empty<T>())
                .OrderByDescending(i => string.IsNullOrWhiteSpace(keySelector(i)));
        }

        internal static OptionGroup CleanUpNames(this OptionGroup optionGroup)
        {
            // TrimEnd removes every trailing colon, so "Size::" becomes "Size"; the group is
            // changed in place and the same instance is returned.
            if (!string.IsNullOrWhiteSpace(optionGroup.Description))
                optionGroup.Description = optionGroup.Description.TrimEnd(':');
            foreach (var field in optionGroup.Options.SelectMany(option => option.Fields ?? new List<OptionCustomField>()))
            {
                if (!string.IsNullOrWhiteSpace(field.Label))
                    field.Label = field.Label.TrimEnd(':');
            }
            return optionGroup;
        }

        internal static IEnumerable<OptionGroup> CleanUpNames(this IEnumerable<OptionGroup> optionGroups)
        {
            foreach (var optionGroup in optionGroups ?? new List<OptionGroup>())
                optionGroup.CleanUpNames();

            return optionGroups;
        }

        public static IEnumerable<IPaymentOption> GetTippableOptions(this IEnumerable<IPaymentOption> options)
        {
            // Keeps options with a positive amount, excluding objects whose exact type is
            // PayInStoreOption; subclasses of it are kept.
            return (options ?? Enumerable.Empty<IPaymentOption>())
                .Where(o => o.Amount > 0.0m && o.GetType() != typeof(PayInStoreOption));
        }

        public static IEnumerable<object> GetFlattenedListOfOptions(this IEnumerable<AppCore.ViewModels.Adapters.IMenuOption> options)
        {
            var flattenedList = new List<object>();

            foreach (var option in options)
            {
                // Visibility controls only the option itself; its fields are added after it even
                // when the option is hidden.
                if (option.IsVisible)
                {
                    flattenedList.Add(option);
                }

                if (option.Fields != null)
                {
                    flattenedList.AddRange(option.Fields);
                }
            }

            return flattenedList;
        }

        /// <summary>
        /// Returns "True" when the object is null and "False" otherwise.
        /// </summary>
        public static string NullCheckToString(this object obj) => (obj == null).ToString();
    }
}
