using System.IO;
using Xamarin.Forms;

namespace VelneTia.Mobile.Models
{
    /// <summary>
    /// A photo taken on the device: its file paths and bytes, and an image source for display.
    /// </summary>
    public class PhotoPath
    {
        public string Identifier { get; set; }
        public string Path { get; set; }
        public string AlbumPath { get; set; }
        public byte[] Bytes { get; set; }
        public bool Readonly { get; set; }

        public ImageSource ImageSource => Bytes == null ? null : ImageSource.FromStream(() => new MemoryStream(Bytes));

        public ImageSource Image => ImageSource;
    }
}
