using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Da.Shared;

namespace Da.Views
{
    /// <summary>A Da.Shared colour as a brush (the network legend's swatches).</summary>
    public sealed class ColorBrush : IValueConverter
    {
        public static ColorBrush Instance { get; } = new ColorBrush();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Da.Shared.Color c ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(c.R, c.G, c.B)) : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// An element handle as text: an activity's index, empty for the project's finish (or, where the
    /// handle is optional, for none).
    /// </summary>
    public sealed class ElementHandleText : IValueConverter
    {
        public static ElementHandleText Instance { get; } = new ElementHandleText();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is ElementHandle { Tag: 1 } handle ? handle.Item.ToString(culture) : "";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            string.IsNullOrWhiteSpace(value as string) ? (targetType == typeof(ElementHandle) ? new ElementHandle(0, 0) : null)
            : int.TryParse((string)value, NumberStyles.None, culture, out var activity) ? new ElementHandle(1, activity) : Binding.DoNothing;
    }
}
