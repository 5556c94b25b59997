/*
 * Value converters used from XAML bindings. Each also implements IMarkupExtension and returns
 * itself, so XAML can create it inline without a resource entry. They map a bound value to a
 * negated bool, a visibility flag, a priority label or an icon taken from the application's
 * resources.
 */
using System;
using System.Globalization;
using VelneTia.Mobile.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelneTia.Mobile.Helpers
{
    /// <summary>
    /// Anything that is not a true bool, null included, converts to true; ConvertBack applies the
    /// same rule, so two-way bindings work.
    /// </summary>
    public class InverseBoolConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }

    /// <summary>
    /// Visible only when the value is set: not null and, for text, not empty.
    /// </summary>
    public class NullVisibilityConverter : IValueConverter, IMarkupExtension
    {
        /// <summary>
        /// Example: "" gives false, while a boxed 0 gives true because it is not null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is string text ? !string.IsNullOrEmpty(text) : value != null;

        /// <summary>
        /// One-way only; a binding that writes back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }

    public class PriorityValueToTextConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Constant patterns against object match only a boxed int 0, 1 or 2; a long, the
            // string "1" or an enum value falls to Unknown.
            switch (value)
            {
                case 0: return "Low";
                case 1: return "Medium";
                case 2: return "High";
                default: return "Unknown";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }

    /// <summary>
    /// The icon path of a recipient: a distribution list, a project or an address.
    /// </summary>
    public class EmailTypeIconConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // DistributionList maps to ContactIcon, Project to DocumentIcon, and every other
            // value, non-enum values included, to Email.
            var key = value is EmailDistributionType type && type == EmailDistributionType.DistributionList ? "ContactIcon"
                : value is EmailDistributionType project && project == EmailDistributionType.Project ? "DocumentIcon" : "Email";
            // The key must exist in the application's resource dictionary loaded by App.
            return Application.Current.Resources[key];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
