/*
 * Wraps one Path whose geometry is parsed from the PathData string and whose fill is the
 * Foreground colour. Changing either property runs the same handler, which rebuilds both. The path
 * stretches uniformly, keeping its aspect ratio, and Foreground defaults to black.
 */
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace VelneTia.Mobile.Controls
{
    /// <summary>
    /// An icon drawn from SVG path data, filled with the foreground colour and scaled to the view.
    /// </summary>
    public class SvgImage : ContentView
    {
        public static readonly BindableProperty PathDataProperty = BindableProperty.Create(propertyName: nameof(PathData), returnType: typeof(string), declaringType: typeof(SvgImage), propertyChanged: OnPathChanged);
        public static readonly BindableProperty ForegroundProperty = BindableProperty.Create(propertyName: nameof(Foreground), returnType: typeof(Color), declaringType: typeof(SvgImage), defaultValue: Color.Black, propertyChanged: OnPathChanged);

        /// <summary>
        /// Created once and installed as Content by the constructor; later changes only replace its
        /// Data and Fill.
        /// </summary>
        private readonly Path _path = new Path { Aspect = Stretch.Uniform };

        public SvgImage()
        {
            Content = _path;
        }

        public string PathData
        {
            set { SetValue(PathDataProperty, value); }
            get { return (string)GetValue(PathDataProperty); }
        }

        public Color Foreground
        {
            set { SetValue(ForegroundProperty, value); }
            get { return (Color)GetValue(ForegroundProperty); }
        }

        private static void OnPathChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var image = (SvgImage)bindable;
            // Null or empty text clears the shape instead of being parsed.
            image._path.Data = string.IsNullOrEmpty(image.PathData) ? null : (Geometry)new PathGeometryConverter().ConvertFromInvariantString(image.PathData);
            // A new brush is made on every change, so a PathData change also reapplies the current
            // colour and a Foreground change alone repaints.
            image._path.Fill = new SolidColorBrush(image.Foreground);
        }
    }
}
