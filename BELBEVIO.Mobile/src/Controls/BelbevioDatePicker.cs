/*
 * Wraps the platform DatePicker with a nullable SelectedDate that stays in step with Date in both
 * directions. A date picked in the control reaches SelectedDate through the DateSelected handler,
 * and a non-null SelectedDate set in code or by a binding is copied into Date. Placeholder,
 * ClearText and DoneText are only stored as bindable values.
 */
using System;
using Xamarin.Forms;

namespace BELBEVIO.Controls
{
    /// <summary>
    /// A date picker whose SelectedDate stays null until a date is picked; Placeholder, ClearText
    /// and DoneText are the texts that the platform renderer shows.
    /// </summary>
    public class BelbevioDatePicker : DatePicker
    {
        public static readonly BindableProperty SelectedDateProperty =
            BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(BelbevioDatePicker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // A null SelectedDate leaves Date untouched, so the base picker keeps its last
                    // date while the nullable value is empty.
                    if (newValue is DateTime date)
                    {
                        ((BelbevioDatePicker)bindable).Date = date;
                    }
                });

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(BelbevioDatePicker));

        public static readonly BindableProperty ClearTextProperty =
            BindableProperty.Create(nameof(ClearText), typeof(string), typeof(BelbevioDatePicker));

        public static readonly BindableProperty DoneTextProperty =
            BindableProperty.Create(nameof(DoneText), typeof(string), typeof(BelbevioDatePicker));

        public BelbevioDatePicker()
        {
            // The two handlers stop after one round: writing back an equal date raises no further
            // property change.
            DateSelected += (sender, e) => SelectedDate = e.NewDate;
        }

        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public string ClearText
        {
            get => (string)GetValue(ClearTextProperty);
            set => SetValue(ClearTextProperty, value);
        }

        public string DoneText
        {
            get => (string)GetValue(DoneTextProperty);
            set => SetValue(DoneTextProperty, value);
        }
    }
}
