/*
 * Builds in code the card shown for each driver entry: a styled Frame around a four-row,
 * five-column Grid of small icon badges, text labels and a colored status strip on the right.
 * Every label gets its text, and sometimes its color, by binding to properties of whatever
 * BindingContext the card receives. CreateIconFrame and CreateTextLabel place the repeated parts
 * in grid cells. FindStyle resolves every style key, first in the page's Resources and then in the
 * application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppCalatori.Resx;
using AppCalatori.Helpers.Controlers;
using Acr.UserDialogs;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.XForms.Border;

namespace AppCalatori.Sofer
{
    public partial class AdaugaSofer : ContentPage
    {
        /// <summary>
        /// Returns the finished card typed as object; the card has no BindingContext of its own, so
        /// all bindings stay unresolved until one is set on it or inherited.
        /// </summary>
        private object LoadSoferTemplate()
        {
            var card = new Frame
            {
                Style = FindStyle("FrameListModern")
            };

            // Columns 0 and 2 size to their icon badges, columns 1 and 3 split the remaining width
            // equally, and column 4 sizes to the status strip.
            var grid = new Grid
            {
                RowSpacing = 5d,
                Margin = new Thickness(5d, 3d)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var cyan = Color.FromHex("#40F8FF");
            var darkBlue = Color.FromHex("#071952");

            grid.Children.Add(CreateIconFrame("\uF47F", cyan, darkBlue, 0, 0));
            grid.Children.Add(CreateTextLabel("CNP", 0));

            grid.Children.Add(CreateIconFrame("\uF007", cyan, darkBlue, 1, 0));
            grid.Children.Add(CreateTextLabel("Nume", 1));

            grid.Children.Add(CreateIconFrame("\uF2F2", cyan, darkBlue, 2, 0));
            // Uses the custom TimeSpan format with escaped colons, so 1 h 5 min 9 s shows as
            // "01:05:09"; a days part of the value is not shown.
            var timpLabel = new Label();
            Grid.SetRow(timpLabel, 2);
            Grid.SetColumn(timpLabel, 1);
            Grid.SetColumnSpan(timpLabel, 3);
            timpLabel.SetBinding(Label.TextProperty, new Binding("TimpCondus", stringFormat: "{0:hh\\:mm\\:ss}"));
            timpLabel.Style = FindStyle("listViewText");
            grid.Children.Add(timpLabel);

            grid.Children.Add(CreateIconFrame("\uF508", Color.FromHex("#D0E7D2"), Color.FromHex("#618264"), 3, 0));
            // Row 3 holds two label pairs side by side, so these labels take a single column each
            // instead of spanning columns 1 to 3.
            var imbarcareLabel = new Label();
            Grid.SetRow(imbarcareLabel, 3);
            Grid.SetColumn(imbarcareLabel, 1);
            imbarcareLabel.SetBinding(Label.TextProperty, "LocalitateImbarcare");
            imbarcareLabel.SetBinding(Label.TextColorProperty, "CuloareIN");
            imbarcareLabel.Style = FindStyle("listViewText");
            grid.Children.Add(imbarcareLabel);

            grid.Children.Add(CreateIconFrame("\uE552", Color.FromHex("#FF6969"), Color.FromHex("#3D0C11"), 3, 2));
            var debarcareLabel = new Label();
            Grid.SetRow(debarcareLabel, 3);
            Grid.SetColumn(debarcareLabel, 3);
            debarcareLabel.SetBinding(Label.TextProperty, "LocalitateDebarcare");
            debarcareLabel.SetBinding(Label.TextColorProperty, "CuloareOUT");
            debarcareLabel.Style = FindStyle("listViewText");
            grid.Children.Add(debarcareLabel);

            // The negative margins push the strip past the grid's margin toward the card's edge,
            // and only its left corners are rounded.
            var statusBorder = new SfBorder
            {
                Margin = new Thickness(0d, -3d, -5d, -3d),
                CornerRadius = new Thickness(8d, 0d, 0d, 8d),
                BorderWidth = 0d,
                WidthRequest = 38d
            };
            Grid.SetRow(statusBorder, 0);
            // Spanning all four rows makes the strip run the full height of the card.
            Grid.SetRowSpan(statusBorder, 4);
            Grid.SetColumn(statusBorder, 4);
            statusBorder.SetBinding(SfBorder.BackgroundColorProperty, "BkcColor");

            var statusLabel = new Label
            {
                FontFamily = "FontAwesomeSolid",
                Margin = new Thickness(5d),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromHex("#0F0F0F"),
                FontSize = 22d
            };
            statusLabel.SetBinding(Label.TextProperty, "DrivingImage");
            statusBorder.Content = statusLabel;
            grid.Children.Add(statusBorder);

            card.Content = grid;
            return card;
        }

        /// <summary>
        /// The icon text is drawn with the IconFrameSmallModern style, so that style supplies the
        /// font the code point is rendered in.
        /// </summary>
        private Frame CreateIconFrame(string icon, Color background, Color iconColor, int row, int column)
        {
            var iconFrame = new Frame
            {
                BackgroundColor = background,
                Style = FindStyle("FrameIconListViewSmallModern")
            };
            Grid.SetRow(iconFrame, row);
            Grid.SetColumn(iconFrame, column);

            iconFrame.Content = new Label
            {
                TextColor = iconColor,
                Text = icon,
                Style = FindStyle("IconFrameSmallModern")
            };
            return iconFrame;
        }

        /// <summary>
        /// Text labels start in column 1 and span three columns, so they cover both Star columns
        /// and the middle icon column.
        /// </summary>
        private Label CreateTextLabel(string path, int row)
        {
            var label = new Label();
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 1);
            Grid.SetColumnSpan(label, 3);
            label.SetBinding(Label.TextProperty, path);
            label.Style = FindStyle("listViewText");
            return label;
        }

        /// <summary>
        /// The page's dictionary is checked first, so a key defined there takes precedence over the
        /// same key in the application's resources.
        /// </summary>
        private Style FindStyle(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return (Style)value;
            // When the key is absent here as well, the dictionary indexer throws. The cast also
            // fails if the stored value is not a Style.
            return (Style)Application.Current.Resources[key];
        }
    }
}
