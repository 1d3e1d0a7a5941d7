/*
 * Builds the content for one list item: a two-by-two grid with two square icon buttons in the top
 * row and a caption under each in the bottom row. The buttons pass their clicks to the owning
 * page's StergeSofer and DebarcaSofer handlers through root. Their shared style comes from
 * GasesteStil, which looks in the page's resources before the application's.
 */
using AppCalatori.Resx;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace AppCalatori.Sofer
{
    public partial class AdaugaSofer : ContentPage
    {
        private sealed partial class s
        {
            internal object LoadDataTemplate()
            {
                Grid grid;
                grid = new Grid();
                grid.VerticalOptions = LayoutOptions.CenterAndExpand;
                grid.HorizontalOptions = LayoutOptions.CenterAndExpand;
                grid.Margin = 0;
                grid.RowSpacing = 0;
                // The two auto-height rows stack each button over its caption, and the two 50-unit
                // columns match the 50x50 buttons so each caption centers under its button.
                grid.RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, Auto");
                grid.ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("50,50");

                SfButton sfButton;
                sfButton = new SfButton();
                sfButton.Clicked += root.StergeSofer;
                sfButton.Style = GasesteStil("listViewButton");
                sfButton.FontFamily = "FontAwesomeSolid";
                sfButton.WidthRequest = 50;
                sfButton.HeightRequest = 50;
                sfButton.BackgroundColor = new Color(1, 0.4117647111415863, 0.4117647111415863, 1);
                sfButton.TextColor = new Color(0.239215686917305, 0.0470588244497776, 0.06666667014360428, 1);
                sfButton.Text = "\uF2ED";
                // No row or column is set, so this button takes the defaults, row 0 and column 0.
                grid.Children.Add(sfButton);

                Label label;
                label = new Label();
                label.Text = AppResources.Delete;
                label.SetValue(Grid.RowProperty, 1);
                label.SetValue(Grid.ColumnProperty, 0);
                // Captions use black text in the light theme and white text in the dark theme.
                label.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                label.FontSize = 12;
                label.HorizontalOptions = LayoutOptions.CenterAndExpand;
                grid.Children.Add(label);

                SfButton sfButton1;
                sfButton1 = new SfButton();
                sfButton1.Clicked += root.DebarcaSofer;
                // Only the column is set, so the row defaults to 0 and this button sits beside the
                // first one.
                sfButton1.SetValue(Grid.ColumnProperty, 1);
                sfButton1.Style = GasesteStil("listViewButton");
                sfButton1.FontFamily = "FontAwesomeSolid";
                sfButton1.WidthRequest = 50;
                sfButton1.HeightRequest = 50;
                sfButton1.BackgroundColor = new Color(0.250980406999588, 0.9725490212440491, 1, 1);
                sfButton1.TextColor = new Color(0.027450980618596077, 0.09803921729326248, 0.32156863808631897, 1);
                sfButton1.Text = "\uE552";
                grid.Children.Add(sfButton1);

                Label label1;
                label1 = new Label();
                label1.Text = AppResources.Disembark;
                label1.SetValue(Grid.RowProperty, 1);
                label1.SetValue(Grid.ColumnProperty, 1);
                label1.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                label1.FontSize = 12;
                label1.HorizontalOptions = LayoutOptions.CenterAndExpand;
                grid.Children.Add(label1);

                return grid;
            }

            /// <summary>
            /// A key defined on the page wins over the application-wide one. If neither dictionary
            /// has the key, the application lookup throws, and a value that is not a Style fails
            /// the cast.
            /// </summary>
            private Style GasesteStil(string cheie)
            {
                if (root.Resources.TryGetValue(cheie, out object stil))
                    return (Style)stil;
                return (Style)Application.Current.Resources[cheie];
            }
        }

        private sealed partial class s
        {
            internal object[] parentValues;
            /// <summary>
            /// This page supplies the click handlers and the first resource dictionary searched. It
            /// must be set before LoadDataTemplate runs, or subscribing the first handler throws.
            /// </summary>
            internal AdaugaSofer root;
        }
    }
}
