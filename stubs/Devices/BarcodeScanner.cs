// Stand-in for ZXing.Net.Mobile's MobileBarcodeScanner (the barcode camera, not served here),
// written from the app's callers. Scan() hands back the text of the card held to the camera:
// MobileBarcodeScanner.NextScanText (set by a test or the start example, used once), else the
// environment variable VT_SCAN_TEXT; with neither, null (the user cancelled). The result is the
// real ZXing.Result of ZXing.Net.
using System;
using System.Threading;
using System.Threading.Tasks;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        static string _nextScanText;

        /// <summary>The text of the card the next Scan() reads (used once, then null).</summary>
        public static string NextScanText
        {
            get => Volatile.Read(ref _nextScanText);
            set => Volatile.Write(ref _nextScanText, value);
        }

        public Task<Result> Scan()
        {
            var text = Interlocked.Exchange(ref _nextScanText, null);
            if (text == null) text = Environment.GetEnvironmentVariable("VT_SCAN_TEXT");
            if (text == null) return Task.FromResult<Result>(null);
            return Task.FromResult(new Result(text, System.Text.Encoding.UTF8.GetBytes(text), new ResultPoint[0], BarcodeFormat.QR_CODE));
        }
    }
}
