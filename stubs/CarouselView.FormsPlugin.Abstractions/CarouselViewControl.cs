// Stand-in for CarouselView.FormsPlugin's CarouselViewControl: shows the item of ItemsSource at
// Position through ItemTemplate, with a row of page dots below it when ShowIndicators is on.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), propertyChanged: Update);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl), propertyChanged: Update);

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay, propertyChanged: Update);

        public static readonly BindableProperty ShowIndicatorsProperty =
            BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false, propertyChanged: Update);

        public static readonly BindableProperty CurrentPageIndicatorTintColorProperty =
            BindableProperty.Create(nameof(CurrentPageIndicatorTintColor), typeof(Color), typeof(CarouselViewControl), Color.Default, propertyChanged: Update);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public bool ShowIndicators
        {
            get => (bool)GetValue(ShowIndicatorsProperty);
            set => SetValue(ShowIndicatorsProperty, value);
        }

        public Color CurrentPageIndicatorTintColor
        {
            get => (Color)GetValue(CurrentPageIndicatorTintColorProperty);
            set => SetValue(CurrentPageIndicatorTintColorProperty, value);
        }

        /// <summary>
        /// Nothing in this stub changes Position, so the shown item changes only when Position is
        /// set in code or by a binding, unlike the plugin's control, which moves between items when
        /// the user swipes.
        /// </summary>
        static void Update(BindableObject bindable, object oldValue, object newValue)
        {
            var carousel = (CarouselViewControl)bindable;
            var items = carousel.ItemsSource?.Cast<object>().ToList();
            if (items == null || carousel.ItemTemplate == null || carousel.Position < 0 || carousel.Position >= items.Count)
            {
                carousel.Content = null;
                return;
            }

            var item = (View)carousel.ItemTemplate.CreateContent();
            item.BindingContext = items[carousel.Position];
            var layout = new StackLayout { Children = { item } };
            if (carousel.ShowIndicators)
            {
                var dots = string.Join(" ", items.Select((x, i) => i == carousel.Position ? "\u25CF" : "\u25CB"));
                layout.Children.Add(new Label { Text = dots, TextColor = carousel.CurrentPageIndicatorTintColor, HorizontalTextAlignment = TextAlignment.Center });
            }
            carousel.Content = layout;
        }
    }
}
