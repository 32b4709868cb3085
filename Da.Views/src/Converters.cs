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

    /// <summary>
    /// Lists read side by side (the report's chart data): row i holds item i of each list, as many rows as
    /// the shortest list has. A UtilFs TypedIndexArray counts as its raw array (the field rawArrayUnsafe,
    /// read by name: Da.Views doesn't reference UtilFs).
    /// </summary>
    public sealed class ZipRows : IMultiValueConverter
    {
        public static ZipRows Instance { get; } = new ZipRows();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var lists = new System.Collections.IList[values.Length];
            var n = values.Length == 0 ? 0 : int.MaxValue;
            for (var k = 0; k < values.Length; k++)
            {
                lists[k] = (values[k]?.GetType().GetField("rawArrayUnsafe")?.GetValue(values[k]) ?? values[k]) as System.Collections.IList;
                if (lists[k] == null) return null;
                n = Math.Min(n, lists[k].Count);
            }
            var rows = new object[n][];
            for (var i = 0; i < n; i++)
            {
                rows[i] = new object[lists.Length];
                for (var k = 0; k < lists.Length; k++) rows[i][k] = lists[k][i];
            }
            return rows;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Item i of a list (values: the list, i), e.g. an activity's view by its id; null out of range.</summary>
    public sealed class ItemAt : IMultiValueConverter
    {
        public static ItemAt Instance { get; } = new ItemAt();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values[0] is System.Collections.IList list && values[1] is int i && i >= 0 && i < list.Count ? list[i] : null;

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>An activity id as ActivateActivityCommand's parameter: that activity, its bar zoomed into view.</summary>
    public sealed class ActivateActivityOptions : IValueConverter
    {
        public static ActivateActivityOptions Instance { get; } = new ActivateActivityOptions();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is int actId ? new ActivateActivityCommandOptions(Microsoft.FSharp.Core.FSharpValueOption<int>.NewValueSome(actId), ActivityFocusBehavior.ZoomToBar) : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// The move of a histogram series one place back (parameter -1) or on (1) among the active ones
    /// (values: the series, the active series); null where it isn't active or can't move.
    /// </summary>
    public sealed class SeriesMove : IMultiValueConverter
    {
        public static SeriesMove Instance { get; } = new SeriesMove();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(values[0] is ActivityTimeSeries series) || !(values[1] is System.Collections.IList active)) return null;
            var from = active.IndexOf(series);
            var to = from + int.Parse((string)parameter, CultureInfo.InvariantCulture);
            return from >= 0 && to >= 0 && to < active.Count ? new ActivityTimeSeriesReorderedEventArgs(from, to) : null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
