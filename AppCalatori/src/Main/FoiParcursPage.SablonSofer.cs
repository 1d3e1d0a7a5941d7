/*
 * Builds the list cell template for the driver action. Each cell is a two-row grid with a 50-unit
 * icon button that calls SeteazaSofer when tapped, and a caption below it whose color follows the
 * app theme. The button style is looked up by key in the page's resources first and then in the
 * application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;
using AppCalatori.Helpers.Controlers;
using AppCalatori.Resx;
using Syncfusion.XForms.Buttons;

namespace AppCalatori.Main
{
    public partial class FoiParcursPage : ContentPage
    {
        private DataTemplate CreateDriverTemplate()
        {
            // The factory lambda runs once for each cell created, so every cell gets its own grid,
            // button and Clicked subscription.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto,Auto"),
                    ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("50"),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0),
                    RowSpacing = 0
                };

                var button = new SfButton
                {
                    Style = FindStyle("listViewButton"),
                    FontFamily = "FontAwesomeSolid",
                    WidthRequest = 50,
                    HeightRequest = 50,
                    BackgroundColor = Color.FromHex("#519259"),
                    TextColor = Color.FromHex("#F4EEA9"),
                    Text = "\uF47F"
                };
                button.Clicked += SeteazaSofer;
                grid.Children.Add(button);

                var label = new Label
                {
                    Text = AppResources.Driver,
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // The label goes in row 1, the second Auto row, so it sits below the button, which
                // stays in the default row 0.
                Grid.SetRow(label, 1);
                Grid.SetColumn(label, 0);
                // The text is black in the light theme and white in the dark theme.
                label.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                grid.Children.Add(label);

                return grid;
            });
        }

        private Style FindStyle(string key)
        {
            // A key found on the page that holds a non-Style value yields null here, and the
            // application resources are not checked.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            // With no style found, the button keeps only the properties set in its initializer.
            return null;
        }
    }
}
