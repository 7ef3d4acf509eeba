using System;
using System.Globalization;
using System.Windows.Data;

namespace Views
{
    /// <summary>
    /// Packs the values of a MultiBinding into an object[], in the order of its bindings
    /// <para>ie a command parameter of several values</para>
    /// </summary>
    public class MultiValueToArrayConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns a copy of <paramref name="values"/>.
        /// </summary>
        /// <param name="values">The values of the bindings.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The values, as an object[].</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values?.Clone();
        }

        /// <summary>
        /// Not supported: the array is only read.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
