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
			// polled every 50 ms until it leaves Unknown or the request finishes.
			if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.iOS)
			{
				if (DeviceInfo.Version.Major >= 14)
				{

					var requestTask = permission.RequestAsync();
					// The loop also ends once the request itself has finished.
					while (!requestTask.IsCompleted && await CheckPermissionStatusAsync(permission) == PermissionStatus.Unknown)
					{
						await Task.Delay(50);
					}
					if (requestTask.IsCompleted)
						return await requestTask;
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
