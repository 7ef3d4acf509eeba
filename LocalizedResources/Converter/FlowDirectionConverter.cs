using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LocalizedResources.Converter
{
    [ValueConversion(typeof(bool), typeof(FlowDirection))]
    public class FlowDirectionConverter : IValueConverter
    {
        #region Singleton

        /// <summary>
        /// Private so that Instance is the only way to get a converter.
        /// </summary>
        FlowDirectionConverter() { }
        /// <summary>
        /// static initializes a new instance of the FlowDirectionConverter class.
        /// </summary>
        class Nested
        {
            /// <summary>
            /// Without this constructor the type could be marked beforefieldinit, and the instance
            /// might be created earlier than the first access to Instance.
            /// </summary>
            static Nested() { }      // Explicit static constructor to tell C# compiler  
            internal static readonly FlowDirectionConverter instance = new FlowDirectionConverter();

        }
        /// <summary>
        /// single shared converter instance
        /// </summary>
        public static FlowDirectionConverter Instance => Nested.instance; // Lazy instantiation 

        #endregion

        /// <summary>
        ///  convert FlowDirection from bool and returns.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any input that is not exactly the integer 1 gives left to right. For example, "1"
            // gives RightToLeft, while "0", "2", "yes" or null give LeftToRight. Null and
            // non-numeric text throw inside the try and are swallowed.
            var isRightToLeft = false;
            try
            {
                isRightToLeft = (int.Parse(value.ToString()) == 1);
            }
            catch (Exception)
            {
                // ignored
            }

            return isRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        /// <summary>
        /// converting back to the source value is not supported
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding is one-way; the flow direction is never written back to the resource
            // value.
            throw new NotSupportedException();
        }
    }
}
