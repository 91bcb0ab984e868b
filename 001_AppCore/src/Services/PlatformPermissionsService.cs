using System.Threading.Tasks;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace AppCore.Services
{
	public class PlatformPermissionsService : IPlatformPermissionsService
	{
		public async Task<PermissionStatus> CheckPermissionStatusAsync(BasePlatformPermission permission)
		{
			return await permission.CheckStatusAsync();
		}
		public void OpenAppSettings()
		{
			AppInfo.ShowSettingsUI();
		}

		// On iOS 14; requestAsync doesn't work for some reason; also the callback doesn't appear until the prompt is accepted/declines
		// Try to fix by using this approach https:// stackoverflow.com/questions/63399820/ios-14-permission-callback-isnt-called-until-the-request-dialog-is-accepted-cal
		public async Task<PermissionStatus> RequestPermissionAsync(BasePlatformPermission permission)
		{
			// On iOS 14 and later the request is started without being awaited, and the status is
			// polled every 50 ms until it leaves Unknown.
			if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.iOS)
			{
				if (DeviceInfo.Version.Major >= 14)
				{

					permission.RequestAsync();
					// If the status never leaves Unknown, this loop never ends.
					while (await CheckPermissionStatusAsync(permission) == PermissionStatus.Unknown)
					{
						await Task.Delay(50);
					}
					return await CheckPermissionStatusAsync(permission);
				}
			}
			return await permission.RequestAsync();
		}
		/// <summary>
		/// The base version never asks for a rationale; a subclass can override this per platform.
		/// </summary>
		public virtual bool ShouldShowRequestPermissionRationale(BasePlatformPermission permission)
		{
			return false;
		}
	}
}
