using System.Collections;
using Xamarin.Forms;

namespace BELBEVIO.Infrastructure
{
    /// <summary>
    /// A StackLayout that holds one view made from ItemTemplate for each item of ItemsSource, with
    /// that item as its binding context.
    /// </summary>
    public class RepeaterView : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RepeaterView),
                propertyChanged: (bindable, oldValue, newValue) => ((RepeaterView)bindable).Populate());

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RepeaterView),
                propertyChanged: (bindable, oldValue, newValue) => ((RepeaterView)bindable).Populate());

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

        void Populate()
        {
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }

            foreach (var item in ItemsSource)
            {
                if (ItemTemplate.CreateContent() is View view)
                {
                    view.BindingContext = item;
                    Children.Add(view);
                }
            }
        }
    }
}
