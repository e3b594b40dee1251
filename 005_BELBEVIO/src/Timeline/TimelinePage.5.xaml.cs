using Xamarin.Forms;
using System.Linq;
using Xamarin.Forms.Xaml;
using System;
using Xamanimation;
using BELBEVIO.Controls;
using BELBEVIO.Infrastructure;

namespace BELBEVIO.Timeline
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimelinePage : ContentPage
    {
        #region Fields
        /// <summary>
        /// Set while a fade runs so that taps during an animation are ignored. The fade-in callback
        /// resets it and the fade-out callback writes it.
        /// </summary>
        private bool isTransformRunning;
        #endregion

        #region Templates
        private DataTemplate CreateTimelineEntryTemplate()
        {
            return new DataTemplate(() =>
            {
                var entryLayout = new StackLayout();

                var statusLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = GetResource<Style>("Header"),
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                };
                statusLabel.SetBinding(Label.TextProperty, new Binding("Status"));
                // Only the first entry shows the overall status header.
                statusLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFirstItem"));
                var completedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("Status"),
                    Value = "Completed"
                };
                // Completed status swaps the white header text for the accent color, and any other
                // status stays white.
                completedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetResource<Color>("Accent") });
                statusLabel.Triggers.Add(completedTrigger);
                entryLayout.Children.Add(statusLabel);

                var entryGrid = new Grid();
                // An entry with no details ignores taps, so it cannot be expanded.
                entryGrid.SetBinding(VisualElement.InputTransparentProperty, new Binding("ItemDetails", converter: GetResource<IValueConverter>("IsNull")));

                var detailRepeater = new RepeaterView
                {
                    StyleId = "detailList",
                    Margin = new Thickness(0, 16, 0, 0),
                    Opacity = 0
                };

                // Both fades target this entry's own repeater and are stored in the grid's
                // resources under these keys.
                entryGrid.Resources.Add("detailsFadeInAnimation", new FadeInAnimation
                {
                    Easing = EasingType.CubicOut,
                    Target = detailRepeater,
                    Duration = "400",
                    Direction = FadeInAnimation.FadeDirection.Down
                });
                entryGrid.Resources.Add("detailsFadeOutAnimation", new FadeToAnimation
                {
                    Easing = EasingType.CubicOut,
                    Target = detailRepeater,
                    Duration = "300",
                    Opacity = 0
                });

                entryGrid.ColumnDefinitions.Add(new ColumnDefinition());
                entryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                entryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                entryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                entryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                entryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var titleLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

                var typeIcon = new Image
                {
                    WidthRequest = 32,
                    HeightRequest = 32
                };
                // The icon only mirrors ItemType, so it is hidden from screen readers to avoid
                // reading the same state twice.
                AutomationProperties.SetIsInAccessibleTree(typeIcon, false);
                typeIcon.SetBinding(Image.SourceProperty, new Binding("ItemType", converter: GetResource<IValueConverter>("StatusToIcon")));
                titleLayout.Children.Add(typeIcon);

                var titleLabel = new Label
                {
                    Margin = new Thickness(4, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    Style = GetResource<Style>("SubHeader"),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    TextColor = GetResource<Color>("Accent")
                };
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                // Title, description and expand button all derive TabIndex from the same item,
                // which keeps their focus order inside the entry.
                titleLabel.SetBinding(VisualElement.TabIndexProperty, new Binding(".", converter: GetResource<IValueConverter>("IndexHelperConverter")));
                titleLayout.Children.Add(titleLabel);
                entryGrid.Children.Add(titleLayout);

                var descriptionLabel = new Label
                {
                    Style = GetResource<Style>("StatusHeaderDescription"),
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center
                };
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
                descriptionLabel.SetBinding(VisualElement.TabIndexProperty, new Binding(".", converter: GetResource<IValueConverter>("IndexHelperConverter")));
                Grid.SetRow(descriptionLabel, 1);
                Grid.SetColumnSpan(descriptionLabel, 2);
                entryGrid.Children.Add(descriptionLabel);

                var expandGrid = new Grid();
                Grid.SetRowSpan(expandGrid, 2);
                // The expand button shows only when the entry has details, the inverse of the
                // InputTransparent binding above.
                expandGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ItemDetails", converter: GetResource<IValueConverter>("IsNull"), converterParameter: "invert"));

                var expandButton = new AccessibleButton
                {
                    BackgroundColor = Color.Transparent,
                    TextColor = Color.Black,
                    FontSize = 38,
                    FontAttributes = FontAttributes.Bold,
                    CornerRadius = 0,
                    Margin = new Thickness(0, 0, -12, 0),
                    Padding = new Thickness(0, 0, -28, 0),
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 56,
                    WidthRequest = 80,
                    HorizontalOptions = LayoutOptions.End,
                    Style = GetResource<Style>("BelbevioCancelButton")
                };
                expandButton.SetBinding(VisualElement.TabIndexProperty, new Binding(".", converter: GetResource<IValueConverter>("IndexHelperConverter")));
                Grid.SetColumn(expandButton, 1);
                // The help text comes from the page's binding context, not the item, so every
                // entry uses one localized string.
                expandButton.SetBinding(AutomationProperties.HelpTextProperty, new Binding("BindingContext.Localize[CollapseButtonHelpText]", source: timelinePage));
                Grid.SetColumnSpan(expandButton, 2);
                Grid.SetRowSpan(expandButton, 2);
                expandButton.SetBinding(Button.TextProperty, new Binding("ButtonText"));
                expandButton.Clicked += ExpandItem;
                expandGrid.Children.Add(expandButton);
                entryGrid.Children.Add(expandGrid);

                Grid.SetColumnSpan(detailRepeater, 2);
                detailRepeater.SetBinding(RepeaterView.ItemsSourceProperty, new Binding("ItemDetails"));
                Grid.SetRow(detailRepeater, 2);
                // Visibility follows IsExpanded, while opacity is driven separately by the fade
                // animations.
                detailRepeater.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpanded"));
                detailRepeater.ItemTemplate = CreateDetailItemTemplate();
                entryGrid.Children.Add(detailRepeater);

                var separator = new BoxView
                {
                    BackgroundColor = Color.Silver,
                    HeightRequest = 1,
                    Margin = new Thickness(0, 8, 0, 16)
                };
                Grid.SetColumnSpan(separator, 2);
                // Every entry except the last draws a separator below itself.
                separator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLastItem", converter: GetResource<IValueConverter>("Not")));
                Grid.SetRow(separator, 3);
                entryGrid.Children.Add(separator);

                entryLayout.Children.Add(entryGrid);
                return entryLayout;
            });
        }

        /// <summary>
        /// Looks up the page's own resources first and falls back to the application dictionary. A
        /// key found in neither throws from the application indexer, and a value of the wrong type
        /// throws on the cast.
        /// </summary>
        private T GetResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;

            return (T)Application.Current.Resources[key];
        }
        #endregion

        #region Event Handlers
        void ExpandItem(object sender, System.EventArgs e)
        {
            if (isTransformRunning)
                return;

            isTransformRunning = true;

            // Finds the grid row that holds detailList by its index, so the height can be opened
            // before the fade-in and collapsed after the fade-out. First throws if that row index
            // has no RowDefinition.
            var rowDefinition = timelinePage.RowDefinitions.First(r => Grid.GetRow(detailList) == timelinePage.RowDefinitions.IndexOf(r));
            // Any opacity other than exactly 1 counts as collapsed, so a list left partly faded is
            // faded in again on the next tap.
            if (detailList.Opacity != 1)
            {
                // The row gets its star height before the fade starts, so the list has room while
                // it appears.
                rowDefinition.Height = new GridLength(1, GridUnitType.Star);
                detailList.Animate("detailsFadeInAnimation", (x) => isTransformRunning = x);
            }
            else
            {
                detailList.Animate("detailsFadeOutAnimation", (x) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The row is collapsed only after the fade-out finishes, so the list never
                        // vanishes in the middle of the animation. The height change is posted to
                        // the main thread because it touches layout.
                        rowDefinition.Height = 0;
                    }); ;

                    // Written from the callback, not inside the posted block, so the flag can be
                    // set before the row height changes.
                    isTransformRunning = x;
                });
            }
        }
        #endregion
    }
}
