/*
 * Returns a permission's runtime type name, including its namespace.
 */
using Xamarin.Essentials;

namespace AppCore.Extensions
{
    public static class PermissionExtensions
    {
        public static string GetFullName(this Xamarin.Essentials.Permissions.BasePlatformPermission permission) => permission.GetType().FullName;
    }
}
