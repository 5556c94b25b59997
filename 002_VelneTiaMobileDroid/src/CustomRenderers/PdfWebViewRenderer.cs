/*
 * Shows a PDF in a PdfWebView through the bundled pdf.js viewer, reading from the PDF folder under
 * the Personal directory, where LocalStorage.Save writes files.
 */
using System.ComponentModel;
using Android.Content;
using Android.Webkit;
using Java.IO;
using VelneTia.Mobile.Controls;
using VelneTia.Mobile.Droid.CustomRenderers;
using VelneTia.Mobile.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Uri = Android.Net.Uri;

[assembly: ExportRenderer(typeof(PdfWebView), typeof(PdfWebViewRenderer))]
namespace VelneTia.Mobile.Droid.CustomRenderers
{
    public class PdfWebViewRenderer : WebViewRenderer
    {
        public PdfWebViewRenderer(Context context) : base(context) { }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
  
            // Reacts only to Uri changes; Uri holds a file name in that folder.
            if (e.PropertyName == "Uri")
            {
                var pdfWebView = Element as PdfWebView;

                Control.Settings.AllowUniversalAccessFromFileURLs = false;
                // Lets the file-URL viewer read the local PDF while universal access stays off.
                Control.Settings.AllowFileAccessFromFileURLs = true;
                Control.Settings.AllowFileAccess = true;

                // The name is URL-encoded into the file parameter, e.g. "a b.pdf" becomes
                // "a+b.pdf".
                Control.LoadUrl(
                         $"file:///android_asset/pdfjs/web/viewer.html?file=file:///{System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)}/PDF/{System.Net.WebUtility.UrlEncode(pdfWebView.Uri)}");
            }
        }
    }
}
