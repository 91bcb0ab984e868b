using System.Threading.Tasks;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace AppCore.Services
{
    /// <summary>
    /// Provides permission access across different platforms
    /// </summary>
    public interface IPlatformPermissionsService
    {
        /// <summary>
        /// Checks the permission status.
        /// </summary>
        /// <param name="permission">The permission we want to check for.</param>
        /// <returns>Returns the permission status.</returns>
        Task<PermissionStatus> CheckPermissionStatusAsync(BasePlatformPermission permission);

        /// <summary>
        /// Requests the permission.
        /// </summary>
        /// <param name="permission">The permission we want to request.</param>
        /// <returns>Returns the permission status.</returns>
        Task<PermissionStatus> RequestPermissionAsync(BasePlatformPermission permission);

        /// <summary>
        /// Opens the app's settings in the device to allow app permissions to be set manually.
        /// </summary>
        void OpenAppSettings();

        /// <summary>
        /// Determines whether the app should show an explanation to the user as to why
        /// it requires a certain permission to be granted if user denied the first attempt to grant permission.
        /// Should be called after a <see cref="RequestPermissionAsync" /> call returns as denied and before requesting permission again.
        /// </summary>
        /// <param name="permission">The permission we want to check for.</param>
        bool ShouldShowRequestPermissionRationale(BasePlatformPermission permission);
    }
}
