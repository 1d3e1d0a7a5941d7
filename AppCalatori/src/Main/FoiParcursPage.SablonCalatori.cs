/*
 * Builds a small view of two stacked rows, a square button with a caption label under it, that
 * starts SeteazaCalator when tapped. The grid is returned without being attached anywhere, so the
 * caller places it.
 */
using Syncfusion.DataSource;
using AppCalatori.Resx;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.Buttons;

namespace AppCalatori.Main
{
    public partial class FoiParcursPage : ContentPage
    {
        private View LoadTravellerTemplate()
        {
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0),
                RowSpacing = 0
            };
            // Both rows size to their content, and the single 50-unit column matches the button's
            // width request.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var button = new SfButton();
            // The handler is subscribed again on every call, so each returned view has its own
            // button wired to the same method.
            button.Clicked += SeteazaCalator;
            button.Style = FindStyle("listViewButton");
            button.FontFamily = "FontAwesomeSolid";
            button.BackgroundColor = Color.FromHex("#DDDEFF");
            button.WidthRequest = 50;
            button.HeightRequest = 50;
            button.TextColor = Color.FromHex("#A1A3FF");
            button.Text = "\uF0C0";
            grid.Children.Add(button);

            var label = new Label
            {
                Text = AppResources.Traveller
            };
            // The button has no row set, so it defaults to row 0 and the label sits below it.
            Grid.SetRow(label, 1);
            Grid.SetColumn(label, 0);
            // Black text applies in the light app theme and white in the dark theme.
            label.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            label.FontSize = 12;
            label.HorizontalOptions = LayoutOptions.CenterAndExpand;
            grid.Children.Add(label);

            return grid;
        }
    }
}
