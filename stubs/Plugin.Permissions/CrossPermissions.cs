// Stand-in for Plugin.Permissions' CrossPermissions and permission classes: every permission answers Granted
// unless a test sets another status (HeadlessPermissions.SetStatus / DefaultStatus).
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; set; } = new HeadlessPermissions();
    }

    public abstract class BasePermission
    {
        protected BasePermission(Permission permission)
        {
            Permission = permission;
        }

        public Permission Permission { get; }
    }

    public class LocationPermission : BasePermission { public LocationPermission() : base(Permission.Location) { } }
    public class LocationWhenInUsePermission : BasePermission { public LocationWhenInUsePermission() : base(Permission.LocationWhenInUse) { } }
    public class LocationAlwaysPermission : BasePermission { public LocationAlwaysPermission() : base(Permission.LocationAlways) { } }
    public class StoragePermission : BasePermission { public StoragePermission() : base(Permission.Storage) { } }
    public class CameraPermission : BasePermission { public CameraPermission() : base(Permission.Camera) { } }

    /// <summary>
    /// The device's permission answers. A request gives the status the user would choose, i.e. the
    /// one set for that permission (Granted by default); a check gives the current status.
    /// </summary>
    public class HeadlessPermissions : IPermissions
    {
        readonly ConcurrentDictionary<Permission, PermissionStatus> _status = new ConcurrentDictionary<Permission, PermissionStatus>();

        /// <summary>Status of every permission not set one by one.</summary>
        public PermissionStatus DefaultStatus { get; set; } = PermissionStatus.Granted;

        /// <summary>Whether the app should explain before asking again (the user denied once).</summary>
        public bool ShouldShowRationale { get; set; }

        public void SetStatus(Permission permission, PermissionStatus status) => _status[permission] = status;

        public PermissionStatus GetStatus(Permission permission) =>
            _status.TryGetValue(permission, out var status) ? status : DefaultStatus;

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() =>
            Task.FromResult(GetStatus(new T().Permission));

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() =>
            Task.FromResult(GetStatus(new T().Permission));

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) =>
            Task.FromResult(ShouldShowRationale && GetStatus(permission) != PermissionStatus.Granted);
    }
}
