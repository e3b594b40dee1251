using System;
using System.Globalization;
using Xamarin.Forms;

namespace BELBEVIO.Infrastructure
{
    /// <summary>
    /// True when the value is null; the parameter "invert" gives true when it is not.
    /// </summary>
    public class IsNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isNull = value == null;
            return parameter as string == "invert" ? !isNull : isNull;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
