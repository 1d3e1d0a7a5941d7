/*
 * Builds, in code, the view for one parcel row in a list: a bordered grid that pairs colored icon
 * badges with labels bound to sender, recipient and parcel properties of the row's binding
 * context. LoadDataTemplate lays out the rows and hands each badge to CreateIcon and each bound
 * text to CreateValue, which only create, position and style views. Three background colors group
 * the sender rows, the recipient rows and the parcel rows.
 */
using AppCalatori.Resx;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppCalatori.Coletarie.Adauga
{
    public partial class ListColeteAdaugate : ContentPage
    {
        /// <summary>
        /// Each call to LoadDataTemplate returns a new view tree, so list rows never share views;
        /// only the static colors are shared.
        /// </summary>
        private sealed class ItemTemplateLoader
        {
            internal object[] parentValues;
            internal ListColeteAdaugate root;

            private static readonly Color SenderColor = Color.FromHex("#42C2FF");
            private static readonly Color RecipientColor = Color.FromHex("#006778");
            private static readonly Color ParcelColor = Color.FromHex("#8E3200");
            private static readonly Color IconTextColor = Color.FromHex("#E9EFC0");

            /// <summary>
            /// Returns the SfBorder as object. The outer columns are Auto, *, Auto, *, so a row
            /// reads icon, value, icon, value, and a value spanning 3 runs from column 1 to the
            /// right edge.
            /// </summary>
            internal object LoadDataTemplate()
            {
                SfBorder root = new SfBorder();
                // As a dynamic resource, the style is looked up by key at runtime and applied
                // again if that resource changes.
                root.SetDynamicResource(VisualElement.StyleProperty, "borderListView");

                Grid grid = new Grid();
                grid.Margin = new Thickness(3);
                grid.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, Auto, Auto, Auto, Auto, Auto, Auto"));
                grid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, *, Auto, *"));

                grid.Children.Add(CreateIcon("\uF124", SenderColor, Color.White, 0, 0));
                grid.Children.Add(CreateValue("Adresa", 0, 1, 3, true));

                grid.Children.Add(CreateIcon("\uF007", SenderColor, Color.White, 1, 0));
                grid.Children.Add(CreateValue("Nume", 1, 1, 1, false));
                grid.Children.Add(CreateIcon("\uF095", SenderColor, Color.White, 1, 2));
                grid.Children.Add(CreateValue("Telefon", 1, 3, 1, false));

                grid.Children.Add(CreateIcon("\uF024", SenderColor, Color.White, 2, 0));
                grid.Children.Add(CreateValue("Judet", 2, 1, 1, false));
                grid.Children.Add(CreateIcon("\uF859", SenderColor, Color.White, 2, 2));
                grid.Children.Add(CreateValue("Oras", 2, 3, 1, false));

                // Recipient rows 3 to 5 repeat the sender layout, with the darker background and
                // the light glyph color.
                grid.Children.Add(CreateIcon("\uF007", RecipientColor, IconTextColor, 3, 0));
                grid.Children.Add(CreateValue("AdresaDestinatar", 3, 1, 3, true));

                grid.Children.Add(CreateIcon("\uF007", RecipientColor, IconTextColor, 4, 0));
                grid.Children.Add(CreateValue("NumeDestinatar", 4, 1, 1, false));
                grid.Children.Add(CreateIcon("\uF095", RecipientColor, IconTextColor, 4, 2));
                grid.Children.Add(CreateValue("TelefonDestinatar", 4, 3, 1, false));

                grid.Children.Add(CreateIcon("\uF024", RecipientColor, IconTextColor, 5, 0));
                grid.Children.Add(CreateValue("JudetDestinatar", 5, 1, 1, false));
                grid.Children.Add(CreateIcon("\uF859", RecipientColor, IconTextColor, 5, 2));
                grid.Children.Add(CreateValue("OrasDestinatar", 5, 3, 1, false));

                // CenterAndExpand on the border itself keeps the badge at its own width, centered
                // in the Auto column 0, rather than filling the cell.
                SfBorder contentIcon = CreateIcon("\uF49C", ParcelColor, IconTextColor, 6, 0);
                contentIcon.HorizontalOptions = LayoutOptions.CenterAndExpand;
                grid.Children.Add(contentIcon);
                grid.Children.Add(CreateValue("Continut", 6, 1, 3, true));

                SfBorder weightIcon = CreateIcon("\uF496", ParcelColor, IconTextColor, 7, 0);
                weightIcon.HorizontalOptions = LayoutOptions.CenterAndExpand;
                grid.Children.Add(weightIcon);

                // CreateValue has no font size parameter, so this label is built inline to get
                // FontSize 12 with the same style key and span.
                Label weight = new Label();
                Grid.SetRow(weight, 7);
                Grid.SetColumn(weight, 1);
                Grid.SetColumnSpan(weight, 3);
                weight.FontSize = 12;
                weight.SetBinding(Label.TextProperty, "TextGreutate");
                weight.SetDynamicResource(VisualElement.StyleProperty, "listViewText");
                grid.Children.Add(weight);

                // A nested grid spanning all four outer columns puts pieces and type side by side.
                // Columns 2 and 3 get no child, so star column 3 still takes a third of the
                // leftover width between the two pairs.
                Grid details = new Grid();
                Grid.SetRow(details, 8);
                Grid.SetColumnSpan(details, 4);
                details.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto"));
                details.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, *, Auto, *,  Auto, *"));

                // Uses corner radius 7 and a wider horizontal margin of 6, where the default badge
                // uses 4 and 3.
                SfBorder piecesIcon = CreateIcon("\uF49A", ParcelColor, IconTextColor, 0, 0, 7, new Thickness(6, 3));
                details.Children.Add(piecesIcon);
                details.Children.Add(CreateValue("Bucati", 0, 1, 1, false));

                SfBorder typeIcon = CreateIcon("\uF187", ParcelColor, IconTextColor, 0, 4, 7, new Thickness(3));
                details.Children.Add(typeIcon);
                details.Children.Add(CreateValue("Tip", 0, 5, 1, false));

                grid.Children.Add(details);

                root.Content = grid;
                return root;
            }

            private static SfBorder CreateIcon(string glyph, Color background, Color textColor, int row, int column)
            {
                return CreateIcon(glyph, background, textColor, row, column, 4, new Thickness(3));
            }

            /// <summary>
            /// Grid row and column are set on the border because the caller adds the border, not
            /// the label, to a grid. The label's HorizontalOptions only center the glyph inside the
            /// border.
            /// </summary>
            private static SfBorder CreateIcon(string glyph, Color background, Color textColor, int row, int column, double cornerRadius, Thickness margin)
            {
                Label icon = new Label
                {
                    Margin = margin,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = textColor,
                    FontFamily = "FontAwesomeLight",
                    Text = glyph
                };

                SfBorder border = new SfBorder();
                border.SetValue(SfBorder.BorderColorProperty, background);
                border.SetValue(SfBorder.BackgroundColorProperty, background);
                // A single value becomes a uniform Thickness, so all four corners share one
                // radius.
                border.SetValue(SfBorder.CornerRadiusProperty, new Thickness(cornerRadius));
                Grid.SetRow(border, row);
                Grid.SetColumn(border, column);
                border.Content = icon;
                return border;
            }

            /// <summary>
            /// The path is a property path, resolved against each row's binding context once the
            /// list assigns it.
            /// </summary>
            private static Label CreateValue(string path, int row, int column, int columnSpan, bool bold)
            {
                Label label = new Label();
                Grid.SetRow(label, row);
                Grid.SetColumn(label, column);
                // Column span defaults to 1, so only wider spans need setting; a span of 3 from
                // column 1 reaches the last column.
                if (columnSpan > 1)
                {
                    Grid.SetColumnSpan(label, columnSpan);
                }
                if (bold)
                {
                    label.FontAttributes = FontAttributes.Bold;
                }
                label.SetBinding(Label.TextProperty, path);
                // Tail truncation keeps the text on one line and ends it with an ellipsis when it
                // is wider than its column.
                label.LineBreakMode = LineBreakMode.TailTruncation;
                label.SetDynamicResource(VisualElement.StyleProperty, "listViewText");
                return label;
            }
        }
    }
}
