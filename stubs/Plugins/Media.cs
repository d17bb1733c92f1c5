// Stand-in for Xam.Plugin.Media, which is not served here: the phone's camera and gallery. Both
// hand back the image file named by the environment variable MIBETEC_PHOTO, or nothing (the user
// cancelled) when it is unset.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class MediaFile
    {
        private readonly string path;

        public MediaFile(string path)
        {
            this.path = path;
        }

        public Stream GetStream() => File.OpenRead(path);
    }
}

namespace Plugin.Media
{
    public class CrossMedia
    {
        public static CrossMedia Current { get; } = new CrossMedia();

        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Photo());

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(Photo());

        private static MediaFile Photo()
        {
            var path = Environment.GetEnvironmentVariable("MIBETEC_PHOTO");
            return string.IsNullOrEmpty(path) ? null : new MediaFile(path);
        }
    }
}
