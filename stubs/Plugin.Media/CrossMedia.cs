// Stand-in for Plugin.Media's CrossMedia: the camera "takes" the picture file a test (HeadlessMedia.CameraPicture)
// or the setting DRANOZO_CAMERA_PICTURE names, storing a copy in the app's pictures folder (in its data folder) as the package does.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; set; } = new HeadlessMedia();
    }

    public class HeadlessMedia : IMedia
    {
        /// <summary>The environment variable naming the picture the camera takes.</summary>
        public const string CameraPictureVariable = "DRANOZO_CAMERA_PICTURE";

        string _storageDirectory;

        /// <summary>Picture file the camera takes; when null, the setting DRANOZO_CAMERA_PICTURE. No picture: the user backs out (null).</summary>
        public string CameraPicture { get; set; }

        /// <summary>Where taken photos are stored (default: Pictures in the app's data folder).</summary>
        public string StorageDirectory
        {
            get => _storageDirectory ?? Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Pictures");
            set => _storageDirectory = value;
        }

        public bool IsCameraAvailable { get; set; } = true;

        public bool IsTakePhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default(CancellationToken))
        {
            if (!IsCameraAvailable)
                throw new NotSupportedException("No camera available");
            token.ThrowIfCancellationRequested();
            string source = CameraPicture ?? Environment.GetEnvironmentVariable(CameraPictureVariable);
            if (string.IsNullOrWhiteSpace(source))
                return Task.FromResult<MediaFile>(null);
            if (!File.Exists(source))
                throw new FileNotFoundException("The camera picture does not exist", source);

            string folder = string.IsNullOrEmpty(options?.Directory) ? StorageDirectory : Path.Combine(StorageDirectory, options.Directory);
            Directory.CreateDirectory(folder);
            string name = string.IsNullOrEmpty(options?.Name)
                ? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetExtension(source)
                : options.Name;
            if (!Path.HasExtension(name))
                name += Path.GetExtension(source);
            string target = Path.Combine(folder, name);
            for (int i = 1; File.Exists(target); i++)
                target = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + "_" + i + Path.GetExtension(name));
            File.Copy(source, target);
            return Task.FromResult(new MediaFile(target, () => File.OpenRead(target)));
        }
    }
}
