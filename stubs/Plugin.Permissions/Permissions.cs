// Stand-in for the Plugin.Permissions package (not served here): the phone's permission system, which grants storage.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Storage }

    public enum PermissionStatus { Denied, Granted, Unknown }
}

namespace Plugin.Permissions
{
    public class Permissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionStatus.Granted);

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

        /// <summary>
        /// Grants every requested permission without showing the system prompt that the real plugin
        /// raises.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
                results[permission] = PermissionStatus.Granted;
            return Task.FromResult(results);
        }
    }

    public static class CrossPermissions
    {
        public static Permissions Current { get; } = new Permissions();
    }
}
