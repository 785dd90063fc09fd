/*
 * Builds the visual row for one payout entry in code and returns it as a ViewCell. The row has a
 * thin coloured line above a three-column grid. The left column stacks two labels bound to the
 * info and date-time text. The right column stacks two labels bound to the amount and status. The
 * middle column stays empty. Each label's style comes from FindStyle, which searches the elements
 * in parentValues and then the application resources.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace DranoZo.ViewPages
{
    public partial class EarningsPage : ContentPage
    {
        private sealed partial class PayOutCellTemplate
        {
            /// <summary>
            /// Elements whose Resources are searched first, in array order; when null, only
            /// application resources are searched, so it must be set before LoadDataTemplate if
            /// page-level styles are needed.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                // Every call builds a fresh cell tree, so rows never share controls.
                var cell = new ViewCell();

                var container = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0, 0, 0, 5)
                };

                // A 1-unit-high StackLayout with a background colour acts as a horizontal rule;
                // together with the container's bottom margin of 5 it separates consecutive rows.
                var separator = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#0F75BD"),
                    Padding = new Thickness(0),
                    HeightRequest = 1,
                    Margin = new Thickness(0)
                };
                container.Children.Add(separator);

                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Star weights 0.4, 0.2 and 0.4 split the width proportionally; for a 300-unit row
                // that gives 120, 60 and 120, and nothing is placed in the 60-unit middle column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });

                var infoStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Spacing = 0
                };
                Grid.SetRow(infoStack, 0);
                Grid.SetColumn(infoStack, 0);
                // Each label's binding path is resolved against the row's binding context, so
                // these names must match the item's property names.
                infoStack.Children.Add(CreateLabel("PayOutInfo", "MediumLableStyleGB"));
                infoStack.Children.Add(CreateLabel("StrPayOutDateTime", "MediumllStyle_GibsonLight"));
                grid.Children.Add(infoStack);

                var amountStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Spacing = 0
                };
                Grid.SetRow(amountStack, 0);
                Grid.SetColumn(amountStack, 2);
                amountStack.Children.Add(CreateLabel("Amount", "LargeLableStyleGB"));
                amountStack.Children.Add(CreateLabel("Status", "MediumllStyle_GibsonLight"));
                grid.Children.Add(amountStack);

                container.Children.Add(grid);
                cell.View = container;
                return cell;
            }

            private Label CreateLabel(string bindingPath, string styleKey)
            {
                var label = new Label
                {
                    Style = FindStyle(styleKey),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // With no converter or format, the bound value's string form is shown directly.
                label.SetBinding(Label.TextProperty, bindingPath);
                return label;
            }

            private Style FindStyle(string key)
            {
                if (parentValues != null)
                {
                    // The first element holding the key wins, so earlier entries override later
                    // ones.
                    foreach (var value in parentValues)
                    {
                        var element = value as VisualElement;
                        // The cast throws InvalidCastException if the resource under this key is
                        // not a Style.
                        if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                            return (Style)resource;
                    }
                }

                if (Application.Current != null && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out var appResource))
                    return (Style)appResource;

                // A missing key fails loudly while the cell is being built.
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
