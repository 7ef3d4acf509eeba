/*
 * Adds the bound values into one total count. Each boxed int is summed and any other value counts
 * as zero, so {3, UnsetValue, 5} gives 8. A null array gives null.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace Views.UserControls.Opportunites
{
    public class SearchCountConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return values == null
                ? (int?) null
                : values.Select(x => x is int ? (int) x : 0).Sum();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
