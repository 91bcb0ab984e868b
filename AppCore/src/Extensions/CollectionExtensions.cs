using System.Collections.Generic;
using System.Linq;

namespace AppCore.Extensions
{
	public static class CollectionExtensions
	{
		/// <summary>
		/// Determines whether this instance is equal to right dictionary
		/// </summary>
		/// <returns><c>true</c> if this instance is equal to right dictionary by content; otherwise, <c>false</c>.</returns>
		public static bool IsEqualTo<TKey, TValue>(this IDictionary<TKey, TValue> left, IDictionary<TKey, TValue> right)
		{
			// Exactly one side null means unequal; both null also returns false below, so two null
			// dictionaries never compare equal.
			if (left == null != (right == null))
				return false;

			if (null == left || null == right)
				return false;

			// Quick checks
			if (left.Count != right.Count)
				return false;

			// Equal counts plus every left key present in right means both hold the same key set.
			if ((from key in left.Keys
				 where !right.Keys.Contains(key)
				 select key).Any())
				return false;

			// Values are compared with object.Equals, so nulls compare equal and reference types
			// use their own Equals.
			return !(from key in left.Keys
					 where !object.Equals(left[key], right[key])
					 select key).Any();
		}

		public static bool In<T>(this T current, params T[] items)
		{
			// A null items array gives false rather than throwing.
			return items != null && items.Contains(current);
		}

		public static bool NotIn<T>(this T current, params T[] items)
		{
			return !current.In(items);
		}

		public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
		{
			return items == null || !items.Any();
		}

		/// <summary>
		/// Safely perform an index operation on an array that may be null or empty
		/// </summary>
		/// <param name="items">Items.</param>
		/// <param name="item">Item.</param>
		public static int SafeIndexOf<T>(this IList<T> items, T item)
		{
			// Returns -1 for a null or empty list, matching IndexOf when the item is absent.
			return items.IsNullOrEmpty() ? Constants.InvalidIndex : items.IndexOf(item);
		}
	}
}
