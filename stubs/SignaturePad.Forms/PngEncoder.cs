// Part of the SignaturePad.Forms stand-in: a minimal PNG writer (8-bit RGBA, IHDR/IDAT/IEND,
// CRC-32, zlib = header + deflate + Adler-32) for the pad's rendered signature.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SignaturePad.Forms
{
    internal static class PngEncoder
    {
        static readonly uint[] CrcTable = BuildCrcTable();

        public static byte[] Encode(byte[] rgba, int width, int height)
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);

            var ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)width);
            WriteBE(ihdr, 4, (uint)height);
            ihdr[8] = 8;  // bit depth
            ihdr[9] = 6;  // colour type RGBA
            WriteChunk(png, "IHDR", ihdr);

            // Each scanline: filter byte 0 (none) then the row's pixels.
            int stride = width * 4;
            var raw = new byte[(stride + 1) * height];
            for (int y = 0; y < height; y++)
                System.Buffer.BlockCopy(rgba, y * stride, raw, y * (stride + 1) + 1, stride);
            WriteChunk(png, "IDAT", Zlib(raw));
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] Zlib(byte[] data)
        {
            var ms = new MemoryStream();
            ms.WriteByte(0x78); ms.WriteByte(0x9C);
            using (var deflate = new DeflateStream(ms, CompressionLevel.Optimal, leaveOpen: true))
                deflate.Write(data, 0, data.Length);
            uint a = 1, b = 0;
            foreach (var d in data) { a = (a + d) % 65521; b = (b + a) % 65521; }
            var adler = new byte[4];
            WriteBE(adler, 0, (b << 16) | a);
            ms.Write(adler, 0, 4);
            return ms.ToArray();
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            WriteBE(len, 0, (uint)data.Length);
            s.Write(len, 0, 4);
            var typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var t in typeBytes) crc = CrcTable[(crc ^ t) & 0xFF] ^ (crc >> 8);
            foreach (var t in data) crc = CrcTable[(crc ^ t) & 0xFF] ^ (crc >> 8);
            var crcBytes = new byte[4];
            WriteBE(crcBytes, 0, crc ^ 0xFFFFFFFF);
            s.Write(crcBytes, 0, 4);
        }

        static void WriteBE(byte[] b, int o, uint v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }

        static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }
    }
}
