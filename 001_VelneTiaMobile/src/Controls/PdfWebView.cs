using Xamarin.Forms;

namespace VelneTia.Mobile.Controls
{
    /// <summary>
    /// Shows a PDF saved under Personal/PDF; Uri is its file name. The platform renderer loads it
    /// in the viewer whenever Uri changes.
    /// </summary>
    public class PdfWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(propertyName: nameof(Uri), returnType: typeof(string), declaringType: typeof(PdfWebView));

        public string Uri
        {
            set { SetValue(UriProperty, value); }
            get { return (string)GetValue(UriProperty); }
        }
    }
}
