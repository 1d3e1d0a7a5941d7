/*
 * Builds the fare page in code. It shows a card with the travel date, the discount box, the
 * fare-option segments and the price, then the departure and arrival cards, then the cancel and
 * next buttons, all inside a scroll view. The picker, discount box, segments and buttons raise the
 * class's own handlers. The info labels kept in fields get no text here.
 */
using AppCalatori.Calator;
using AppCalatori.Helpers.Controlers;
using AppCalatori.Resx;
using RestSharp;
using SdkApi;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace AppCalatori.Calator
{
    public partial class PretBilet : ContentPage
    {
        private Label lblPlecare, lblTaraPlecare, lblOrasPlecare, lblCoatchStationPlecare, lblDataPlecare, lblTimePlecare;
        private Label lblSosire, lblTaraSosire, lblOrasSosire, lblCoatchStationSosire, lblDataSosire, lblTimeSosire;
        private SfBorder datePlecare, dateSosire;
        private BorderlessDatePicker datePicker;
        private SfAutoComplete cmbReducere;
        private SfSegmentedControl segmentControl;
        /// <summary>
        /// Price text sits beside a fixed icon inside pretData, which is row 5 of the choice card.
        /// </summary>
        private Label lblPret;
        private Grid pretData;
        private SfButton btnRenunta, btnNext;

        /// <summary>
        /// Builds the page in code; every field wired here must exist before the date, discount or
        /// segment handlers run.
        /// </summary>
        private void InitializeComponent()
        {
            Style FindStyle(string key) => (Style)Application.Current.Resources[key];

            RowDefinitionCollection AutoRows(int count)
            {
                var rows = new RowDefinitionCollection();
                for (int i = 0; i < count; i++)
                    rows.Add(new RowDefinition { Height = GridLength.Auto });
                return rows;
            }

            Label CreateInfoLabel(int row, int column, bool centered)
            {
                var label = new Label { FontSize = 14, TextColor = Color.Black };
                if (centered)
                    label.VerticalOptions = LayoutOptions.CenterAndExpand;
                Grid.SetRow(label, row);
                Grid.SetColumn(label, column);
                return label;
            }

            Label CreateIconLabel(int row, int column, string glyph)
            {
                var label = CreateInfoLabel(row, column, true);
                label.FontFamily = "FontAwesomeSolid";
                label.Text = glyph;
                return label;
            }

            Label CreateTitleLabel(string text)
            {
                var label = new Label
                {
                    Text = text,
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black
                };
                Grid.SetColumn(label, 0);
                Grid.SetColumnSpan(label, 3);
                return label;
            }

            Grid CreateStationGrid(Label title, Label country, Label city, Label station, Label date, Label time)
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    Margin = new Thickness(3),
                    RowDefinitions = AutoRows(5),
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                Grid.SetColumnSpan(station, 3);
                grid.Children.Add(title);
                grid.Children.Add(CreateIconLabel(1, 0, "\uF7A2"));
                grid.Children.Add(country);
                grid.Children.Add(CreateIconLabel(1, 2, "\uF64F"));
                grid.Children.Add(city);
                grid.Children.Add(CreateIconLabel(2, 0, "\uE00F"));
                grid.Children.Add(station);
                grid.Children.Add(CreateIconLabel(3, 0, "\uF783"));
                grid.Children.Add(date);
                grid.Children.Add(CreateIconLabel(3, 2, "\uF017"));
                grid.Children.Add(time);
                return grid;
            }

            this.SetAppThemeColor(BackgroundColorProperty, Color.White, Color.Black);

            // Travel date, discount and fare option
            var departureDateLabel = new Label { Text = AppResources.DepartureDate, FontSize = 13 };
            departureDateLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            datePicker = new BorderlessDatePicker
            {
                Margin = new Thickness(3, 0),
                Format = "(dddd) - dd.MM.yyyy"
            };
            datePicker.SetAppThemeColor(DatePicker.TextColorProperty, Color.FromHex("#393b3a"), Color.FromHex("#ebf0f6"));
            datePicker.DateSelected += DataPlecareDateSelected;

            var dateBorder = new SfBorder
            {
                Style = FindStyle("borderSimpleSyncfusion"),
                Content = datePicker
            };
            Grid.SetRow(dateBorder, 1);

            var discountLabel = new Label { Text = AppResources.Discount, FontSize = 13 };
            discountLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            Grid.SetRow(discountLabel, 2);

            cmbReducere = new SfAutoComplete
            {
                HeightRequest = 40,
                SuggestionBoxPlacement = SuggestionBoxPlacement.Bottom,
                NoResultsFoundText = AppResources.UnidentifiedDiscount,
                Style = FindStyle("defautAutoComplet")
            };
            cmbReducere.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#f5f6f8"), Color.FromHex("#2f333c"));
            cmbReducere.SetAppThemeColor(SfAutoComplete.BorderColorProperty, Color.FromHex("#f5f6f8"), Color.FromHex("#2f333c"));
            cmbReducere.SetAppThemeColor(SfAutoComplete.TextColorProperty, Color.Black, Color.White);
            cmbReducere.SelectionChanged += SelectareReducere;

            var discountBorder = new SfBorder
            {
                Style = FindStyle("borderSimpleSyncfusion"),
                Content = cmbReducere
            };
            Grid.SetRow(discountBorder, 3);

            var selectionIndicator = new SelectionIndicatorSettings();
            selectionIndicator.SetAppThemeColor(SelectionIndicatorSettings.ColorProperty, Color.FromHex("#5534A5"), Color.FromHex("#9BA3EB"));

            segmentControl = new SfSegmentedControl
            {
                CornerRadius = 25,
                Margin = new Thickness(0, 0, 0, 5),
                SegmentHeight = 37,
                FontIconFontFamily = "FontAwesomeLight",
                SelectedIndex = 0,
                FontIconFontSize = 15,
                DisplayMode = SegmentDisplayMode.ImageWithText,
                VisibleSegmentsCount = 3,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                SelectionIndicatorSettings = selectionIndicator
            };
            segmentControl.SetAppThemeColor(SfSegmentedControl.FontIconFontColorProperty, Color.FromHex("#5534A5"), Color.FromHex("#9BA3EB"));
            segmentControl.SetAppThemeColor(SfSegmentedControl.FontColorProperty, Color.FromHex("#5534A5"), Color.FromHex("#9BA3EB"));
            segmentControl.SetAppThemeColor(SfSegmentedControl.BorderColorProperty, Color.FromHex("#5534A5"), Color.FromHex("#9BA3EB"));
            segmentControl.SelectionChanged += SelectionChangedSegment;
            Grid.SetRow(segmentControl, 4);

            // Price
            var priceIcon = new Label
            {
                FontFamily = "FontAwesomeSolid",
                FontSize = 20,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = "\uF53A"
            };
            priceIcon.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            lblPret = new Label
            {
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(3, 0),
                FontSize = 18
            };
            lblPret.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            Grid.SetColumn(lblPret, 1);

            pretData = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            pretData.Children.Add(priceIcon);
            pretData.Children.Add(lblPret);
            Grid.SetRow(pretData, 5);

            var choiceGrid = new Grid
            {
                Margin = new Thickness(3),
                RowSpacing = 3,
                RowDefinitions = AutoRows(6),
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            choiceGrid.Children.Add(departureDateLabel);
            choiceGrid.Children.Add(dateBorder);
            choiceGrid.Children.Add(discountLabel);
            choiceGrid.Children.Add(discountBorder);
            choiceGrid.Children.Add(segmentControl);
            choiceGrid.Children.Add(pretData);

            var choiceBorder = new SfBorder
            {
                CornerRadius = new Thickness(6),
                BorderWidth = 1,
                Content = choiceGrid
            };
            choiceBorder.SetAppThemeColor(SfBorder.BorderColorProperty, Color.FromHex("#f5f6f8"), Color.FromHex("#323943"));
            choiceBorder.SetAppThemeColor(SfBorder.BackgroundColorProperty, Color.FromHex("#f5f6f8"), Color.FromHex("#323943"));
            Grid.SetRow(choiceBorder, 3);
            Grid.SetColumn(choiceBorder, 0);

            // Departure
            lblPlecare = CreateTitleLabel(AppResources.Departure);
            lblTaraPlecare = CreateInfoLabel(1, 1, true);
            lblOrasPlecare = CreateInfoLabel(1, 3, true);
            lblCoatchStationPlecare = CreateInfoLabel(2, 1, true);
            lblDataPlecare = CreateInfoLabel(3, 1, false);
            lblTimePlecare = CreateInfoLabel(3, 3, false);

            datePlecare = new SfBorder
            {
                BorderColor = Color.FromHex("#D2FCE7"),
                BackgroundColor = Color.FromHex("#D2FCE7"),
                CornerRadius = new Thickness(6),
                BorderWidth = 1,
                Content = CreateStationGrid(lblPlecare, lblTaraPlecare, lblOrasPlecare, lblCoatchStationPlecare, lblDataPlecare, lblTimePlecare)
            };

            // Arrival
            lblSosire = CreateTitleLabel(AppResources.Arrival);
            lblTaraSosire = CreateInfoLabel(1, 1, true);
            lblOrasSosire = CreateInfoLabel(1, 3, true);
            lblCoatchStationSosire = CreateInfoLabel(2, 1, true);
            lblDataSosire = CreateInfoLabel(3, 1, false);
            lblTimeSosire = CreateInfoLabel(3, 3, false);

            dateSosire = new SfBorder
            {
                BorderColor = Color.FromHex("#F7E7D0"),
                BackgroundColor = Color.FromHex("#F7E7D0"),
                CornerRadius = new Thickness(6),
                BorderWidth = 1,
                Content = CreateStationGrid(lblSosire, lblTaraSosire, lblOrasSosire, lblCoatchStationSosire, lblDataSosire, lblTimeSosire)
            };
            Grid.SetRow(dateSosire, 1);

            // Buttons
            btnRenunta = new SfButton
            {
                Style = FindStyle("smallBtn"),
                ShowIcon = true,
                Text = AppResources.Cancel,
                ImageAlignment = Syncfusion.XForms.Buttons.Alignment.Left,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#D63031"),
                ImageWidth = 25,
                ImageSource = new FontImageSource
                {
                    FontFamily = "FontAwesomeSolid",
                    Glyph = "\uF2EA",
                    Color = Color.White,
                    Size = 25
                }
            };
            btnRenunta.Clicked += RenuntaClicked;
            Grid.SetRow(btnRenunta, 0);
            Grid.SetColumn(btnRenunta, 0);

            btnNext = new SfButton
            {
                Style = FindStyle("smallBtn"),
                ShowIcon = true,
                Text = AppResources.NextStep,
                ImageAlignment = Syncfusion.XForms.Buttons.Alignment.Right,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#618264"),
                ImageWidth = 25,
                ImageSource = new FontImageSource
                {
                    FontFamily = "FontAwesomeSolid",
                    Glyph = "\uF061",
                    Color = Color.White,
                    Size = 25
                }
            };
            btnNext.Clicked += NextStep;
            Grid.SetRow(btnNext, 0);
            Grid.SetColumn(btnNext, 1);

            var buttonsGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 20),
                RowDefinitions = AutoRows(1),
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            buttonsGrid.Children.Add(btnRenunta);
            buttonsGrid.Children.Add(btnNext);
            Grid.SetRow(buttonsGrid, 4);

            var routeRows = AutoRows(4);
            routeRows.Add(new RowDefinition { Height = new GridLength(80) });
            var routeGrid = new Grid
            {
                RowSpacing = 2,
                RowDefinitions = routeRows,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            routeGrid.Children.Add(datePlecare);
            routeGrid.Children.Add(dateSosire);
            routeGrid.Children.Add(buttonsGrid);

            var mainStack = new StackLayout();
            mainStack.Children.Add(choiceBorder);
            mainStack.Children.Add(routeGrid);

            var scrollView = new ScrollView
            {
                Margin = new Thickness(8, 0),
                Content = mainStack
            };

            var rootBorder = new SfBorder
            {
                Style = FindStyle("PageMainBorderMidabex"),
                Content = scrollView
            };

            Content = rootBorder;
        }
    }
}
