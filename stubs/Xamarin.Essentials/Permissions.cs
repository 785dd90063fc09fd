// Stand-in for Xamarin.Essentials' Permissions and PermissionStatus: every permission answers Granted unless a
// test sets another status (Permissions.SetStatus / DefaultStatus); a request gives that status as the user's answer.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        static readonly ConcurrentDictionary<Type, PermissionStatus> Status = new ConcurrentDictionary<Type, PermissionStatus>();

        /// <summary>Status of every permission not set one by one.</summary>
        public static PermissionStatus DefaultStatus { get; set; } = PermissionStatus.Granted;

        public static void SetStatus<TPermission>(PermissionStatus status) where TPermission : BasePermission =>
            Status[typeof(TPermission)] = status;

        /// <summary>Forgets the statuses set one by one.</summary>
        public static void ResetStatuses() => Status.Clear();

        internal static PermissionStatus GetStatus(Type permission) =>
            Status.TryGetValue(permission, out var status) ? status : DefaultStatus;

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(GetStatus(typeof(TPermission)));

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(GetStatus(typeof(TPermission)));

        public abstract class BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public class LocationAlways : BasePermission
        {
        }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException()
        {
        }

        public FeatureNotEnabledException(string message) : base(message)
        {
        }
    }
}
