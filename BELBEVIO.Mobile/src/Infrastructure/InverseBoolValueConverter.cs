using System;
using System.Globalization;
using Xamarin.Forms;

namespace BELBEVIO.Infrastructure
{
    /// <summary>
    /// Turns true into false and false into true, both ways; the XAML knows it as "Not".
    /// </summary>
    public class InverseBoolValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
