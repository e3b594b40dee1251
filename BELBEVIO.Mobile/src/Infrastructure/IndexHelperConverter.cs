using System;
using System.Globalization;
using BELBEVIO.Timeline;
using Xamarin.Forms;

namespace BELBEVIO.Infrastructure
{
    /// <summary>
    /// Gives the tab index of a timeline item's elements: the Index of the item bound to them.
    /// </summary>
    public class IndexHelperConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as EvaluationItemViewModel)?.Index ?? 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
