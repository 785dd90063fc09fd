using Rg.Plugins.Popup.Services;
using DranoZo.Controls;
using DranoZo.Resx;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    public partial class OrderListPage : ContentPage
    {
        static readonly Color SeparatorColor = Color.FromRgb(143, 143, 143);

#if false // repeats OrderListPage.xaml.cs: the page is built by OrderListPage(JobViewModel, bool), and it has ClipboardGestureRecognizer_Tapped
        public OrderListPage()
        {
            InitializeComponent();
            RefreshData();
        }

        void ClipboardGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender is Label)
            {
               
                var contain = ((Label)sender).ClassId;
                // ToLower makes the match case-insensitive, so the mixed-case ClassIds set in
                // CreateAddressSection still match these lowercase literals. Any other ClassId
                // copies nothing.
                if (contain.ToLower() == "classid_pickupaddress")
                {
                    Clipboard.SetTextAsync(AppResources.title_pick_up + "= " + ((Label)sender).Text);
                
                }
                else if(contain.ToLower() == "classid_deliveryaddress")
                {
                    Clipboard.SetTextAsync(AppResources.delivery + "= " + ((Label)sender).Text);
                }

                // The confirmation popup is pushed for every tapped Label, including one whose
                // ClassId matched neither branch. Neither this call nor the clipboard write is
                // awaited.
                PopupNavigation.Instance.PushAsync(new LocationCopyPopup());
            }
        }
#endif

        ViewCell CreateOrderCell()
        {
            var grid = new Grid { Margin = new Thickness(0, 10, 0, 0) };
            // Each section takes one Auto row, so unfilled rows collapse to zero height.
            for (int row = 0; row < 16; row++)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var partnerSection = CreateSection(0);
            // The partner row and its separator show or hide together as one section.
            partnerSection.SetBinding(VisualElement.IsVisibleProperty, "IsShowOrderPartnerType");
            partnerSection.Children.Add(CreateLabel("OrderPartnerType", "MediumTextStyle", new Thickness(15, 5, 0, 0), LayoutOptions.Start, true));
            partnerSection.Children.Add(CreateSeparator(1, new Thickness(15, 1, 15, 1)));
            grid.Children.Add(partnerSection);

            var orderSection = CreateValueSection(1, "LabelOrderIndex", false, "OrderPid");
            // The order-number row is built but always hidden.
            orderSection.IsVisible = false;
            grid.Children.Add(orderSection);

            grid.Children.Add(CreateValueSection(2, "LblStartTime", false, "LblDeliveryWindowStartAt"));
            grid.Children.Add(CreateValueSection(3, "LblEndTime", false, "LblDeliveryWindowEndtAt"));
            grid.Children.Add(CreateValueSection(4, "LblEarningEstimate", true, "EarningEstimate"));

            var bonusSection = CreateValueSection(5, "LblPeakHourBonus", true, "PeakHourBonus");
            // This replaces the section's default visibility, so the bonus row shows only when the
            // converter accepts the PeakHourBonus value.
            bonusSection.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("PeakHourBonus", converter: FindResource<IValueConverter>("PeakHourBonusRowConverter")));
            grid.Children.Add(bonusSection);

            grid.Children.Add(CreateAddressSection(6, "LblPickUpAddress", "ClassId_PickupAddress", "PickupAddress", 1, new Thickness(15, 1, 15, 1)));
            // The drop-off separator is 4 high with no margin, so it spans the full width and
            // marks the end of an entry. The other separators are 1 high and inset by 15.
            grid.Children.Add(CreateAddressSection(7, "LblDropOffAddress", "ClassId_DeliveryAddress", "DeliveryAddress", 4, new Thickness(0)));

            return new ViewCell { View = grid };
        }

        StackLayout CreateSection(int row)
        {
            var section = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(section, row);
            return section;
        }

        StackLayout CreateValueSection(int row, string captionPath, bool captionBold, string valuePath)
        {
            var section = CreateSection(row);

            var grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            // The 6:4 star split gives the caption 60% of the width and the value 40%. At 300
            // units wide that is 180 and 120.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

            var caption = CreateLabel(captionPath, "MediumTextStyle", new Thickness(15, 5, 0, 0), LayoutOptions.Start, captionBold);
            Grid.SetColumn(caption, 0);
            grid.Children.Add(caption);

            // The value column is right-aligned and always bold, whatever the caption weight.
            var value = CreateLabel(valuePath, "MediumTextStyle", new Thickness(0, 5, 15, 0), LayoutOptions.End, true);
            Grid.SetColumn(value, 1);
            grid.Children.Add(value);

            section.Children.Add(grid);
            section.Children.Add(CreateSeparator(1, new Thickness(15, 1, 15, 1)));
            return section;
        }

        StackLayout CreateAddressSection(int row, string captionPath, string classId, string addressPath, double separatorHeight, Thickness separatorMargin)
        {
            var section = CreateSection(row);
            section.Orientation = StackOrientation.Vertical;

            section.Children.Add(CreateLabel(captionPath, "MediumTextStyle", new Thickness(15, 0, 0, 0), LayoutOptions.Start, false));

            var address = CreateLabel(addressPath, "AddressTextStyle", new Thickness(15, 0, 15, 0), LayoutOptions.Start, false);
            // The tap handler reads this ClassId to decide which prefix to put on the copied text.
            address.ClassId = classId;
            var tap = new TapGestureRecognizer();
            tap.Tapped += ClipboardGestureRecognizer_Tapped;
            address.GestureRecognizers.Add(tap);
            section.Children.Add(address);

            section.Children.Add(CreateSeparator(separatorHeight, separatorMargin));
            return section;
        }

        Label CreateLabel(string path, string styleKey, Thickness margin, LayoutOptions horizontal, bool bold)
        {
            var label = new Label
            {
                Style = FindResource<Style>(styleKey),
                Margin = margin,
                HorizontalOptions = horizontal,
                VerticalOptions = LayoutOptions.Start
            };
            // The path resolves against the cell's BindingContext, which is one item of the list.
            label.SetBinding(Label.TextProperty, path);
            if (bold)
                label.FontAttributes = FontAttributes.Bold;
            return label;
        }

        StackLayout CreateSeparator(double height, Thickness margin)
        {
            return new StackLayout
            {
                BackgroundColor = SeparatorColor,
                HeightRequest = height,
                Margin = margin
            };
        }

        T FindResource<T>(string key)
        {
            // Page resources take precedence over application resources. A missing application key
            // throws KeyNotFoundException, and a value of the wrong type throws
            // InvalidCastException.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }
    }
}
