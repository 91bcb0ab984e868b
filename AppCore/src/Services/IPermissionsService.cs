/*
 * Declares permission checks over Xamarin.Essentials platform permissions: reading status, granted
 * or denied tests, and requesting with an optional rationale title and message. It also covers
 * offering an app settings prompt, deciding whether to request, and shortcuts for location
 * permission.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace AppCore.Services
{
    public interface IPermissionsService
    {
        Task<PermissionStatus> GetPermissionStatusAsync(BasePlatformPermission permission);

        Task<bool> PermissionGrantedAsync(BasePlatformPermission permission);

        Task<bool> PermissionDeniedAsync(BasePlatformPermission permission);

        Task<bool> RequestPermissionAsync(BasePlatformPermission permission, string permissionRationaleTitle = null, string permissionRationaleMessage = null);

        Task<bool> DisplayAppSettingsPromptAsync(BasePlatformPermission permission, string promptTitle, string promptMessage);

        Task<bool> ShouldRequestPermissionAsync(BasePlatformPermission permission);

        Task<bool> LocationPermissionIsGrantedAsync();

        Task<bool> LocationPermissionIsDeniedAsync();
    }
}
