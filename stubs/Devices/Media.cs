// Stand-in for Plugin.Media (Xam.Plugin.Media: camera and gallery, not served here), written from
// the app's callers. The camera/gallery is a device: the image it hands back is set by its caller,
// CrossMedia.NextPhotoPath (a test, the start example), else the environment variable
// VT_CAMERA_PHOTO (a path to an image file). With neither, it hands back null, as when the user
// cancels. The file is copied, as a camera writes a new file for each shot.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full, Custom }

    public class StoreCameraMediaOptions
    {
        public int CompressionQuality { get; set; } = 100;
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public bool SaveToAlbum { get; set; }
        public bool SaveMetaData { get; set; } = true;
    }

    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; } = 100;
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public bool SaveMetaData { get; set; } = true;
    }

    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    public class MediaFile
    {
        public MediaFile(string path, string albumPath)
        {
            Path = path;
            AlbumPath = albumPath;
        }

        /// <summary>The app's own copy of the photo.</summary>
        public string Path { get; }
        /// <summary>The photo in the device's album (gallery), or null when it was not saved there.</summary>
        public string AlbumPath { get; }

        /// <summary>The photo upright; the stand-in's photos are taken upright, so its bytes as they are.</summary>
        public Stream GetStreamWithImageRotatedForExternalStorage() => File.OpenRead(Path);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly Lazy<IMedia> _current = new Lazy<IMedia>(() => new DeviceMedia());
        static string _nextPhotoPath;

        public static IMedia Current => _current.Value;

        /// <summary>
        /// The image file the next TakePhotoAsync/PickPhotoAsync hands back (used once, then null).
        /// Unset: the VT_CAMERA_PHOTO environment variable; neither: null (the user cancelled).
        /// </summary>
        public static string NextPhotoPath
        {
            get => Volatile.Read(ref _nextPhotoPath);
            set => Volatile.Write(ref _nextPhotoPath, value);
        }

        /// <summary>Where the "phone" keeps its photos: the app's copies and the album. Default: a temp folder.</summary>
        public static string StorageFolder { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "VelneTiaMedia");

        internal static string TakeNextPhoto()
        {
            var path = Interlocked.Exchange(ref _nextPhotoPath, null);
            if (string.IsNullOrEmpty(path)) path = Environment.GetEnvironmentVariable("VT_CAMERA_PHOTO");
            if (string.IsNullOrEmpty(path)) return null;
            if (!File.Exists(path)) throw new FileNotFoundException("The photo set for the camera stand-in does not exist.", path);
            return path;
        }

        sealed class DeviceMedia : IMedia
        {
            static int _counter;

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                var source = TakeNextPhoto();
                if (source == null) return Task.FromResult<MediaFile>(null);
                var name = NewName(source);
                var path = CopyTo(source, "Camera", name);
                var album = options != null && options.SaveToAlbum ? CopyTo(source, "Album", name) : null;
                return Task.FromResult(new MediaFile(path, album));
            }

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            {
                var source = TakeNextPhoto();
                if (source == null) return Task.FromResult<MediaFile>(null);
                // A picked photo is already in the album; the app gets its own copy of it.
                var path = CopyTo(source, "Picked", NewName(source));
                return Task.FromResult(new MediaFile(path, System.IO.Path.GetFullPath(source)));
            }

            static string NewName(string source) =>
                $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}_{Interlocked.Increment(ref _counter)}{System.IO.Path.GetExtension(source)}";

            static string CopyTo(string source, string folder, string name)
            {
                var dir = System.IO.Path.Combine(StorageFolder, folder);
                Directory.CreateDirectory(dir);
                var target = System.IO.Path.Combine(dir, name);
                File.Copy(source, target, true);
                return target;
            }
        }
    }
}
