using System.Threading.Tasks;

namespace VelneTia.Mobile.Helpers
{
    /// <summary>
    /// The iOS barcode scanner; returns the scanned text, or null when cancelled.
    /// </summary>
    public interface IBarcodeScanner
    {
        Task<string> ScanBarcode();
    }
}
