/*
 * Builds a data template for list rows on this page, where each row is a two-row grid with two
 * icon buttons side by side and a localized caption under each. Both buttons share a list-button
 * style resolved by StilButonLista, and their Clicked events go to the page's IncepeCursa and
 * IncheieCursa handlers.
 */
using AppCalatori.Resx;
using AppCalatori.Sofer;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppCalatori.Sofer
{
    public partial class AdaugaSofer : ContentPage
    {
        public AdaugaSofer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Looks in the page's own resource dictionary first and falls back to the application
        /// dictionary. The `as` cast yields null if the entry is not a Style, while the application
        /// indexer throws KeyNotFoundException if the key is absent there too.
        /// </summary>
        private Style StilButonLista()
        {
            if (Resources != null && Resources.TryGetValue("listViewButton", out object stil))
                return stil as Style;
            return Application.Current.Resources["listViewButton"] as Style;
        }

        private DataTemplate SablonButoaneCursa()
        {
            // The factory runs once for each row the template realizes, so every row gets its own
            // grid, buttons and handler subscriptions rather than sharing controls.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0),
                    RowSpacing = 0,
                    ColumnSpacing = 5,
                    RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, Auto"),
                    ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("50.50")
                };

                var butonIncepe = new SfButton
                {
                    Style = StilButonLista(),
                    FontFamily = "FontAwesomeSolid",
                    WidthRequest = 50,
                    HeightRequest = 50,
                    BackgroundColor = Color.FromRgb(208, 231, 210),
                    TextColor = Color.FromRgb(97, 130, 100),
                    Text = "\uF207"
                };
                // Each realized row subscribes the same page method, so one handler serves the
                // buttons of every row.
                butonIncepe.Clicked += IncepeCursa;
                grid.Children.Add(butonIncepe);

                var etichetaIncepe = new Label
                {
                    Text = AppResources.Drive,
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // Row 1 puts the caption under the button; the column stays at the default 0.
                Grid.SetRow(etichetaIncepe, 1);
                // The caption is black in the light theme and white in the dark theme, switching
                // when the app theme changes.
                etichetaIncepe.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                grid.Children.Add(etichetaIncepe);

                var butonIncheie = new SfButton
                {
                    WidthRequest = 50,
                    HeightRequest = 50,
                    Style = StilButonLista(),
                    FontFamily = "FontAwesomeSolid",
                    BackgroundColor = Color.FromRgb(245, 232, 183),
                    TextColor = Color.FromRgb(205, 92, 8),
                    Text = "\uF11E"
                };
                butonIncheie.Clicked += IncheieCursa;
                // Column 1 places this button beside the first one, and its caption below follows
                // the same column.
                Grid.SetColumn(butonIncheie, 1);
                grid.Children.Add(butonIncheie);

                var etichetaIncheie = new Label
                {
                    Text = AppResources.Finish,
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(etichetaIncheie, 1);
                Grid.SetColumn(etichetaIncheie, 1);
                etichetaIncheie.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                grid.Children.Add(etichetaIncheie);

                // The grid is the root view of each row.
                return grid;
            });
        }
    }
}
