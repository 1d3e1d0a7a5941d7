/*
 * Builds the page in code and wires its events: the toolbar item to PrintRaportZi, the date picker
 * and order entry to DateSelected and TextChanged, swipes and taps on the list, and the add button
 * to CreateNew.
 */
using AppCalatori.Resx;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppCalatori.Coletarie.Adauga
{
    public partial class ListColeteAdaugate : ContentPage
    {
        private SfListView listData;
        private DatePicker datePicker;
        private Entry entryComanda;

        /// <summary>
        /// Builds the page in code: a search header in grid row 0 above the parcel list in row 1.
        /// </summary>
        private void InitializeComponent()
        {
            Title = AppResources.Add;
            BackgroundColor = (Color)Application.Current.Resources["PrimaryBackground"];

            var titleLabel = new Label
            {
                Text = AppResources.Add,
                Style = (Style)Application.Current.Resources["TitleDesign"]
            };
            var titleLayout = new StackLayout();
            titleLayout.Children.Add(titleLabel);
            NavigationPage.SetTitleView(this, titleLayout);

            var reportItem = new ToolbarItem();
            reportItem.Clicked += PrintRaportZi;
            reportItem.IconImageSource = new FontImageSource
            {
                FontFamily = "FontAwesomeLight",
                Glyph = "\uF873",
                Color = Color.White,
                Size = 22
            };
            ToolbarItems.Add(reportItem);

            var mainLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var mainGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var listGrid = new Grid
            {
                Style = (Style)Application.Current.Resources["GridSearchPage"]
            };
            Grid.SetRow(listGrid, 1);

            listData = new SfListView
            {
                StyleId = "listData",
                Style = (Style)Application.Current.Resources["DefaultListviewSearch"]
            };
            listData.ScrollStateChanged += ScrollStateChanged;
            listData.AllowSwiping = true;
            listData.SwipeOffset = 150d;
            listData.SwipeStarted += ListSwipeStarted;
            listData.SwipeEnded += ListSwipeEnded;
            listData.ItemTapped += EditItemTapped;
            listData.SelectionBackgroundColor = Color.Transparent;
            listData.AutoFitMode = AutoFitMode.Height;
            listData.ItemSpacing = new Thickness(2d);

            var rightSwipeLoader = new RightSwipeTemplateLoader { root = this };
            var rightSwipeTemplate = new DataTemplate(rightSwipeLoader.LoadDataTemplate);
            rightSwipeLoader.parentValues = new object[] { rightSwipeTemplate, listData, listGrid, mainGrid, mainLayout, this };
            listData.RightSwipeTemplate = rightSwipeTemplate;

            var itemLoader = new ItemTemplateLoader { root = this };
            var itemTemplate = new DataTemplate(itemLoader.LoadDataTemplate);
            itemLoader.parentValues = new object[] { itemTemplate, listData, listGrid, mainGrid, mainLayout, this };
            listData.ItemTemplate = itemTemplate;

            listGrid.Children.Add(listData);

            var addLayout = new RelativeLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 80d
            };
            RelativeLayout.SetWidthConstraint(addLayout, Constraint.RelativeToParent(parent => parent.Width));

            var addButton = new SfButton
            {
                Margin = new Thickness(0d, 20d, 0d, 0d),
                WidthRequest = 200d
            };
            addButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(4d));
            addButton.Clicked += CreateNew;
            addButton.ShowIcon = true;
            addButton.BackgroundColor = Color.FromHex("#2ED573");
            addButton.SetValue(SfBorder.HasShadowProperty, true);
            addButton.FontSize = 18;
            addButton.ImageWidth = 28;
            addButton.ImageAlignment = Alignment.Start;
            addButton.FontFamily = "Montserrat-Bold";
            addButton.Text = AppResources.Add;
            addButton.ImageSource = new FontImageSource
            {
                FontFamily = "FontAwesomeLight",
                Glyph = "\uF5FF",
                Color = Color.White,
                Size = 30
            };
            addLayout.Children.Add(addButton, (Constraint)null);
            listGrid.Children.Add(addLayout);
            mainGrid.Children.Add(listGrid);

            var searchBorder = new SfBorder
            {
                Style = (Style)Application.Current.Resources["SearchFrame"]
            };

            var searchGrid = new Grid
            {
                RowSpacing = -3d,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var dateInputLayout = new SfTextInputLayout();
            dateInputLayout.SetDynamicResource(VisualElement.StyleProperty, "TextInputSearch");
            dateInputLayout.LeadingView = new Label
            {
                Style = (Style)Application.Current.Resources["IconInputBefore"],
                Text = "\uF784"
            };
            datePicker = new DatePicker
            {
                StyleId = "datePicker",
                Style = (Style)Application.Current.Resources["mainDatePicker"]
            };
            datePicker.DateSelected += DateSelected;
            dateInputLayout.InputView = datePicker;
            searchGrid.Children.Add(dateInputLayout);

            var orderInputLayout = new SfTextInputLayout
            {
                Style = (Style)Application.Current.Resources["TextInputSearch"]
            };
            Grid.SetRow(orderInputLayout, 1);
            orderInputLayout.LeadingView = new Label
            {
                Style = (Style)Application.Current.Resources["IconInputBefore"],
                Text = "\uF002"
            };
            entryComanda = new Entry
            {
                StyleId = "entryComanda"
            };
            entryComanda.TextChanged += TextChanged;
            entryComanda.SetDynamicResource(VisualElement.StyleProperty, "searchEntry");
            orderInputLayout.InputView = entryComanda;
            searchGrid.Children.Add(orderInputLayout);

            searchBorder.Content = searchGrid;
            mainGrid.Children.Add(searchBorder);
            mainLayout.Children.Add(mainGrid);

            Content = mainLayout;
        }
    }
}
