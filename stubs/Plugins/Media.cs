// Stand-in for Xam.Plugin.Media: taking a photo; the photo comes from the device stand-in through CrossMedia.NextPhotoPath.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions { }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public Stream GetStream() => File.OpenRead(Path);
        public void Dispose() { }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        // Set by the device stand-in: the file the camera "takes" next; null means the user cancels.
        public static string NextPhotoPath { get; set; }

        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        /// <summary>
        /// This is always true here, unlike the plugin, which reports whether the device has a
        /// camera.
        /// </summary>
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;

        // Like the camera, the photo lands in a file of the app's own (the app deletes it after upload).
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var source = CrossMedia.NextPhotoPath;
            CrossMedia.NextPhotoPath = null;
            if (source == null)
                return Task.FromResult<MediaFile>(null);
            var path = Path.Combine(Path.GetTempPath(), "IMG_" + Guid.NewGuid().ToString("N") + Path.GetExtension(source));
            File.Copy(source, path);
            return Task.FromResult(new MediaFile(path));
        }
    }
}
