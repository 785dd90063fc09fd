/*
 * Converts map bitmap descriptors to native Android ones through the library's default factory.
 * Results are cached by descriptor id in a thread-safe dictionary, so descriptors that share an id
 * reuse one native object.
 */
using System.Collections.Concurrent;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Android.Factories;
using NativeBitmapDescriptor = Android.Gms.Maps.Model.BitmapDescriptor;

namespace DranoZo.Droid.Services
{
    public sealed class CachingNativeBitmapDescriptorFactory : IBitmapDescriptorFactory
    {
        private readonly ConcurrentDictionary<string, NativeBitmapDescriptor> _cache =
            new ConcurrentDictionary<string, NativeBitmapDescriptor>();

        public NativeBitmapDescriptor ToNative(BitmapDescriptor descriptor)
        {
            var defaultFactory = DefaultBitmapDescriptorFactory.Instance;

            // Descriptors without an id skip the cache and are converted again on every call.
            if (!string.IsNullOrEmpty(descriptor.Id))
            {
                // The first conversion stored for an id wins, and later descriptors with that id
                // get it even if their content differs. Under concurrent first calls the factory
                // may run more than once, but only one result is kept.
                NativeBitmapDescriptor nativeDescriptor = _cache.GetOrAdd(
                            descriptor.Id, 
                            _ => defaultFactory.ToNative(descriptor));
                return nativeDescriptor;
            }

            return defaultFactory.ToNative(descriptor);
        }
    }
}
