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
    /// An element handle as a place in a list of activity views: the activities by index, or (parameter
    /// "finish") the project's finish first, then the activities; -1 (no choice) for none.
    /// </summary>
    public sealed class ElementHandleIndex : IValueConverter
    {
        public static ElementHandleIndex Instance { get; } = new ElementHandleIndex();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is ElementHandle { Tag: 1 } handle ? handle.Item + offset(parameter) : offset(parameter) - 1;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            (int)value >= offset(parameter) ? new ElementHandle(1, (int)value - offset(parameter)) : offset(parameter) == 1 ? new ElementHandle(0, 0) : null;

        static int offset(object parameter) => parameter as string == "finish" ? 1 : 0;
    }
}
