// Stand-in for Plugin.Media.Abstractions (package not served by the registry): the camera API, options and the media file it returns.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
        MaxWidthHeight
    }

    public class StoreCameraMediaOptions
    {
        /// <summary>Sub-folder of the app's pictures folder the photo is stored in.</summary>
        public string Directory { get; set; }
        /// <summary>File name of the stored photo; a free name is made if it is taken.</summary>
        public string Name { get; set; }
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CustomPhotoSize { get; set; } = 100;
        public int CompressionQuality { get; set; } = 100;
        public bool SaveToAlbum { get; set; }
    }

    /// <summary>A photo on disk; GetStream opens it for reading.</summary>
    public sealed class MediaFile : IDisposable
    {
        readonly Func<Stream> _open;
        bool _disposed;

        public MediaFile(string path, Func<Stream> streamGetter, string albumPath = null)
        {
            Path = path;
            AlbumPath = albumPath;
            _open = streamGetter;
        }

        public string Path { get; }
        public string AlbumPath { get; }

        public Stream GetStream()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(MediaFile));
            return _open();
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        /// <summary>Takes a photo; null when the user backs out of the camera.</summary>
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default(CancellationToken));
    }
}
