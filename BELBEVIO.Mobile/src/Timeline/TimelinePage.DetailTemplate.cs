/*
 * Builds in code the view for each item of a timeline DataTemplate: a grid of two columns and
 * three rows whose labels and icon bind to the item's Title, IsFirstInTitle, Details, Status and
 * Order. CreateTimelineItemTemplate hands CreateTimelineItemView to the template as a factory.
 * Named styles and the status-to-icon converter come through FindResource, which checks page
 * resources before application resources.
 */
using BELBEVIO.Controls;
using Xamarin.Forms;

namespace BELBEVIO.Timeline {
	using Device = Xamarin.Forms.Device;

	public partial class TimelinePage : ContentPage {
		private DataTemplate CreateTimelineItemTemplate() {
			// Passing the method rather than a built view lets the template call it for every item
			// it creates, so items never share controls.
			return new DataTemplate(CreateTimelineItemView);
		}

		private object CreateTimelineItemView() {
			// Column 0 is auto-sized for the icon and order number, and column 1 takes the
			// remaining width. Row 0 holds the title, row 1 the order and details, and row 2 the
			// icon and status.
			var grid = new Grid { Margin = new Thickness(0, 0, 0, 8) };
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition());
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var titleLabel = new Label();
			// The title spans both columns and is visible only for items whose IsFirstInTitle is
			// true.
			titleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFirstInTitle"));
			Grid.SetColumnSpan(titleLabel, 2);
			titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
			titleLabel.TextColor = Color.Black;
			titleLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, titleLabel);
			titleLabel.Style = (Style)FindResource("Bold");
			titleLabel.MaxLines = 1;
			titleLabel.Margin = new Thickness(0, 0, 0, 8);
			grid.Children.Add(titleLabel);

			var statusLabel = new Label();
			Grid.SetRow(statusLabel, 2);
			Grid.SetColumn(statusLabel, 1);
			statusLabel.Margin = new Thickness(4, 0, 0, 0);
			statusLabel.SetBinding(Label.TextProperty, new Binding("Status"));
			statusLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, statusLabel);
			// Red is the default colour. The trigger below turns the label green only while Status
			// equals "Accepted" exactly, and any other value brings back red.
			statusLabel.TextColor = Color.Red;
			statusLabel.Style = (Style)FindResource("Regular");
			var acceptedTrigger = new DataTrigger(typeof(Label)) {
				Binding = new Binding("Status"),
				Value = "Accepted"
			};
			acceptedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Green });
			statusLabel.Triggers.Add(acceptedTrigger);
			grid.Children.Add(statusLabel);

			var detailsLabel = new Label();
			Grid.SetRow(detailsLabel, 1);
			Grid.SetColumn(detailsLabel, 1);
			detailsLabel.Margin = new Thickness(4, 0, 0, 0);
			detailsLabel.SetBinding(Label.TextProperty, new Binding("Details"));
			detailsLabel.TextColor = Color.Black;
			detailsLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, detailsLabel);
			detailsLabel.Style = (Style)FindResource("Regular");
			grid.Children.Add(detailsLabel);

			var statusIcon = new Image();
			AutomationProperties.SetIsInAccessibleTree(statusIcon, false);
			statusIcon.WidthRequest = 28;
			statusIcon.HeightRequest = 28;
			Grid.SetRow(statusIcon, 2);
			// The StatusToIcon converter maps the same Status value to the image, so the icon and
			// the status text always follow one property.
			statusIcon.SetBinding(Image.SourceProperty, new Binding("Status", converter: (IValueConverter)FindResource("StatusToIcon")));
			statusIcon.VerticalOptions = LayoutOptions.Center;
			statusIcon.HorizontalOptions = LayoutOptions.Center;
			grid.Children.Add(statusIcon);

			var orderLabel = new IgnoreLabel();
			orderLabel.Style = (Style)FindResource("Regular");
			// The label is hidden from accessibility, focus and touch, so it is shown on screen
			// only and never read or tapped.
			AutomationProperties.SetIsInAccessibleTree(orderLabel, false);
			orderLabel.IsTabStop = false;
			orderLabel.InputTransparent = true;
			orderLabel.TextColor = Color.Black;
			orderLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, orderLabel);
			orderLabel.HorizontalTextAlignment = TextAlignment.Center;
			orderLabel.HorizontalOptions = LayoutOptions.Center;
			orderLabel.VerticalOptions = LayoutOptions.Start;
			Grid.SetRow(orderLabel, 1);
			orderLabel.SetBinding(Label.TextProperty, new Binding("Order"));
			grid.Children.Add(orderLabel);

			return grid;
		}

		private object FindResource(string key) {
			// A key in the page's own resources overrides the same key at application level. If
			// neither dictionary has the key, the application indexer throws KeyNotFoundException.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}
	}
}
