// Stand-in for Plugin.Permissions (not served here), the device's permission prompts: a request is
// answered as by a user who grants it, unless a test's own call sets another Answer.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
	public enum Permission { Unknown, Phone, Storage }

	public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

	public interface IPermissions
	{
		Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
		Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
	}
}

namespace Plugin.Permissions
{
	public class DevicePermissions : IPermissions
	{
		readonly Dictionary<Permission, PermissionStatus> granted = new Dictionary<Permission, PermissionStatus>();

		/// <summary>What the user answers to the next requests.</summary>
		public PermissionStatus Answer { get; set; } = PermissionStatus.Granted;

		public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
			=> Task.FromResult(granted.TryGetValue(permission, out var status) ? status : PermissionStatus.Denied);

		public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
		{
			foreach (var permission in permissions)
				granted[permission] = Answer;
			return Task.FromResult(permissions.ToDictionary(p => p, p => Answer));
		}
	}

	public static class CrossPermissions
	{
		public static DevicePermissions Current { get; set; } = new DevicePermissions();
	}
}
