/*
 * Builds, in code, the data template for a list item: a bordered card with a grid of icon glyph
 * labels beside labels bound to the item's properties. CreateItemTemplate lays out three rows of
 * icon/text pairs, and AddIcon and AddText each create one label, style it and place it in a grid
 * cell. Styles are looked up by key through FindStyle, first in the page's resources and then in
 * the application's. The bottom row's labels also bind their text colour to the item's Culoare
 * property.
 */
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace AppCalatori.Coletarie
{
    public partial class Intrare : ContentPage
    {
        public Intrare()
        {
            InitializeComponent();
        }

        private DataTemplate CreateItemTemplate()
        {
            // The factory runs for each item the list creates, so every item gets its own grid and
            // labels, and their bindings resolve against that item's BindingContext.
            return new DataTemplate(() =>
            {
                var grid = new Grid { Margin = new Thickness(3d) };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Columns alternate Auto for icons and Star for text, so the two text columns
                // split the leftover width equally.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                AddIcon(grid, 0, 0, "\uF2C2", false);
                var driver = AddText(grid, 0, 1, "Montserrat-SemiBold", "Sofer", null, false);
                // The first row has only one icon/text pair, so the text spans columns 1 to 3 and
                // fills the rest of the row.
                Grid.SetColumnSpan(driver, 3);

                AddIcon(grid, 1, 0, "\uF602", false);
                AddText(grid, 1, 1, "Montserrat-SemiBold", "Tara", null, false);
                AddIcon(grid, 1, 2, "\uF64F", false);
                AddText(grid, 1, 3, "Montserrat-SemiBold", "Localitate", null, false);

                AddIcon(grid, 2, 0, "\uF029", true);
                AddText(grid, 2, 1, "Montserrat-Bold", "CodBare", null, true);
                AddIcon(grid, 2, 2, "\uF783", true);
                // The format shows the value as two-digit day, month, hour and minute with a
                // four-digit year, on a 24-hour clock.
                AddText(grid, 2, 3, "Montserrat-Bold", "DataOra", "{0:dd.MM.yyyy HH:mm}", true);

                return new SfBorder
                {
                    Style = FindStyle("borderListView"),
                    Content = grid
                };
            });
        }

        private Label AddIcon(Grid grid, int row, int column, string glyph, bool colored)
        {
            var label = new Label
            {
                FontFamily = "FontAwesomeLight",
                Text = glyph
            };
            if (colored)
                label.SetBinding(Label.TextColorProperty, new Binding("Culoare"));
            // FindStyle can return null, and the label then keeps its default look.
            label.Style = FindStyle("listViewText");
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            grid.Children.Add(label);
            return label;
        }

        private Label AddText(Grid grid, int row, int column, string fontFamily, string path, string format, bool colored)
        {
            var label = new Label { FontFamily = fontFamily };
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
            if (colored)
                label.SetBinding(Label.TextColorProperty, new Binding("Culoare"));
            label.Style = FindStyle("listViewText");
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            grid.Children.Add(label);
            return label;
        }

        private Style FindStyle(string key)
        {
            // A key found here that is not a Style gives null; the application resources are not
            // searched after it.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
