/*
 * Copies a stream, from its current position to the end, into a byte array through an in-memory
 * buffer; the caller still owns and disposes the input.
 */
using System.IO;
using System.Threading.Tasks;

namespace VelneTia.Mobile.Helpers
{
    public static class ImageConverter
    {
        public static async Task<byte[]> ReadFully(Stream input)
        {
            using (var ms = new MemoryStream())
            {
                await input.CopyToAsync(ms);
                return ms.ToArray();
            }
        }
    }
}
