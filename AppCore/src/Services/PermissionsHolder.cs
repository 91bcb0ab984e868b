/*
 * Holds one shared instance of each location permission, built lazily on first Value access with
 * thread-safe initialization.
 */
using System;
using static Xamarin.Essentials.Permissions;

namespace AppCore.Services
{
	public static class PermissionsHolder
	{
		public static Lazy<LocationAlways> LocationAlways = new Lazy<LocationAlways>(() => new LocationAlways(), true);
		public static Lazy<LocationWhenInUse> LocationWhenInUse = new Lazy<LocationWhenInUse>(() => new LocationWhenInUse(), true);
	}
}
