/*
 * Builds the swipe content for each list row: a grid with two icon buttons above two caption
 * labels, the buttons wired to PrintClicked and PrintRecepitClicked. RightSwipeTemplateLoader
 * gives each row its own cell by asking the owning page for this template and calling
 * CreateContent on it. Button and label styles are looked up by key, first in the page's resources
 * and then in the application's.
 */
using Xamarin.Forms;
using Syncfusion.XForms.Buttons;
using AppCalatori.Resx;

namespace AppCalatori.Coletarie.Adauga
{
    public partial class ListColeteAdaugate
    {
        private sealed class RightSwipeTemplateLoader
        {
            internal object[] parentValues;
            /// <summary>
            /// Owning page whose template and resources are used; it must be set before
            /// LoadDataTemplate runs, or the call fails on a null reference.
            /// </summary>
            internal ListColeteAdaugate root;

            /// <summary>
            /// The swipe view of one row: the cell that CreatePrintTemplate builds.
            /// </summary>
            internal object LoadDataTemplate() => root.CreatePrintTemplate().CreateContent();
        }

        private DataTemplate CreatePrintTemplate()
        {
            // The factory lambda runs on every CreateContent call, so each row gets new controls
            // and its own Clicked subscriptions.
            return new DataTemplate(() =>
            {
                // Two 60-unit columns over a 60-unit icon row and a 20-unit caption row give a 120
                // by 80 block.
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 60 },
                        new RowDefinition { Height = 20 }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 60 },
                        new ColumnDefinition { Width = 60 }
                    }
                };

                var printButton = new SfButton
                {
                    Style = FindStyle("listViewButton"),
                    FontFamily = "FontAwesomeSolid",
                    BackgroundColor = Color.FromRgb(65, 125, 122),
                    TextColor = Color.White,
                    Text = "\uF02F"
                };
                printButton.Clicked += PrintClicked;
                Grid.SetRow(printButton, 0);
                Grid.SetColumn(printButton, 0);
                grid.Children.Add(printButton);

                // Caption goes in row 1 of column 0, directly under the print button.
                var printLabel = new Label
                {
                    Text = AppResources.Print,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Style = FindStyle("listViewText")
                };
                Grid.SetRow(printLabel, 1);
                Grid.SetColumn(printLabel, 0);
                grid.Children.Add(printLabel);

                var receiptButton = new SfButton
                {
                    Style = FindStyle("listViewButton"),
                    FontFamily = "FontAwesomeSolid",
                    BackgroundColor = Color.FromRgb(84, 160, 255),
                    TextColor = Color.White,
                    Text = "\uF570"
                };
                // The receipt button sits in column 1, beside the print button, with its caption
                // below it.
                receiptButton.Clicked += PrintRecepitClicked;
                Grid.SetRow(receiptButton, 0);
                Grid.SetColumn(receiptButton, 1);
                grid.Children.Add(receiptButton);

                var receiptLabel = new Label
                {
                    Text = AppResources.Recepit,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Style = FindStyle("listViewText")
                };
                Grid.SetRow(receiptLabel, 1);
                Grid.SetColumn(receiptLabel, 1);
                grid.Children.Add(receiptLabel);

                return grid;
            });
        }

        /// <summary>
        /// Page resources win over application resources for the same key. If the page holds the
        /// key but its value is not a Style, the result is null and the application is not
        /// searched.
        /// </summary>
        private Style FindStyle(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }
            return null;
        }
    }
}
