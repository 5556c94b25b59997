// Stand-in for Android.Webkit.WebView and WebSettings, as far as 002's PdfWebViewRenderer uses them:
// the file-access settings and LoadUrl, which records the URL loaded.
namespace Android.Webkit
{
    public class WebSettings
    {
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowFileAccess { get; set; } = true;
    }

    public class WebView
    {
        public WebView(global::Android.Content.Context context) { }

        public WebSettings Settings { get; } = new WebSettings();

        /// <summary>The URL last loaded.</summary>
        public string Url { get; private set; }

        public void LoadUrl(string url) => Url = url;
    }
}
