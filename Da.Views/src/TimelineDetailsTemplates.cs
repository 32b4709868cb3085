using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Controls;

namespace Da.Views
{
    /// <summary>
    /// A details record's rows (SuperListBoxItems: a revision's calendar tree, the activities on a calendar, the
    /// external rows) as the controller of a SuperListBox in TimelineDetailsTemplates.xaml.
    /// </summary>
    public sealed class SuperListBoxItemsController : IValueConverter
    {
        public static SuperListBoxItemsController Instance { get; } = new SuperListBoxItemsController();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not IEnumerable items) return null;
            var controller = new SuperListBoxController();
            controller.AddRange(items.Cast<SuperListBoxItem>());
            return controller;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
