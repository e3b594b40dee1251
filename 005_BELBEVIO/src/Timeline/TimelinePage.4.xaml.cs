using BELBEVIO.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BELBEVIO.Timeline {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class TimelinePage : ContentPage {
		public TimelinePage () {
			InitializeComponent ();
		}

		private DataTemplate CreateTimelineEntryTemplate () {
			return new DataTemplate (CreateTimelineEntryView);
		}

		/// <summary>
		/// Builds one entry's view for the DataTemplate, so it runs once per entry; resources are
		/// looked up on each call. Layout: column 0 holds the order and icon, column 1 the text;
		/// row 0 the title, row 1 details, row 2 status.
		/// </summary>
		private object CreateTimelineEntryView () {
			var indexHelper = (IValueConverter)FindResource ("IndexHelperConverter");
			var statusToIcon = (IValueConverter)FindResource ("StatusToIcon");
			var boldStyle = (Style)FindResource ("Bold");
			var regularStyle = (Style)FindResource ("Regular");
			var mediumSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label));

			var grid = new Grid ();
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
			grid.ColumnDefinitions.Add (new ColumnDefinition ());
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

			var titleLabel = new Label {
				TextColor = Color.Black,
				FontSize = mediumSize,
				Style = boldStyle,
				MaxLines = 1,
				Margin = new Thickness (0, 0, 0, 8)
			};
			// The title shows only on the first entry of its group, so later entries in a group
			// repeat no heading.
			titleLabel.SetBinding (VisualElement.IsVisibleProperty, "IsFirstInTitle");
			// Tab index comes from the whole entry through the converter, keeping keyboard order
			// tied to the entry, not to visual position.
			titleLabel.SetBinding (VisualElement.TabIndexProperty, new Binding (".", converter: indexHelper));
			Grid.SetColumnSpan (titleLabel, 2);
			titleLabel.SetBinding (Label.TextProperty, "Title");
			grid.Children.Add (titleLabel);

			var detailsLabel = new Label {
				Margin = new Thickness (4, 0, 0, 0),
				TextColor = Color.Black,
				FontSize = mediumSize,
				Style = regularStyle
			};
			Grid.SetRow (detailsLabel, 1);
			detailsLabel.SetBinding (VisualElement.TabIndexProperty, new Binding (".", converter: indexHelper));
			Grid.SetColumn (detailsLabel, 1);
			detailsLabel.SetBinding (Label.TextProperty, "Details");
			grid.Children.Add (detailsLabel);

			var statusLabel = new Label {
				Margin = new Thickness (4, 0, 0, 0),
				FontSize = mediumSize,
				TextColor = Color.Black,
				Style = regularStyle
			};
			Grid.SetRow (statusLabel, 2);
			statusLabel.SetBinding (VisualElement.TabIndexProperty, new Binding (".", converter: indexHelper));
			Grid.SetColumn (statusLabel, 1);
			statusLabel.SetBinding (Label.TextProperty, "Status");
			grid.Children.Add (statusLabel);

			var statusIcon = new Image {
				WidthRequest = 28,
				HeightRequest = 28,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			// Hidden from screen readers because the status label beside it already speaks the
			// same value.
			AutomationProperties.SetIsInAccessibleTree (statusIcon, false);
			Grid.SetRow (statusIcon, 2);
			statusIcon.SetBinding (Image.SourceProperty, new Binding ("Status", converter: statusToIcon));
			grid.Children.Add (statusIcon);

			var orderLabel = new IgnoreLabel {
				Style = regularStyle,
				IsTabStop = false,
				InputTransparent = true,
				TextColor = Color.Black,
				FontSize = mediumSize,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Start
			};
			// Kept out of the accessible tree, tab order and touch input so the number is seen but
			// never read or focused.
			AutomationProperties.SetIsInAccessibleTree (orderLabel, false);
			Grid.SetRow (orderLabel, 1);
			orderLabel.SetBinding (Label.TextProperty, "Order");
			grid.Children.Add (orderLabel);

			return grid;
		}

		/// <summary>
		/// Page resources take priority; a missing key then falls to the application resources,
		/// whose indexer throws if absent there too.
		/// </summary>
		private object FindResource (string key) {
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;
			return Application.Current.Resources[key];
		}
	}
}
