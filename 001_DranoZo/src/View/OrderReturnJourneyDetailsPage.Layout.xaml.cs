/*
 * Builds the return-journey details page in code: a root grid split 9:1 between a scrolling
 * details area and a bottom bar with a help button and two hidden icons. The details grid stacks
 * the address, delivery and order sections, the distance display, the return instruction and the
 * action buttons into its rows. Styles and converters are looked up through GetStaticResource, and
 * value labels bind to properties of the page's BindingContext. Button clicks and icon taps are
 * wired to the page's handlers.
 */
using Plugin.Permissions.Abstractions;
using DranoZo.Resx;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    public partial class OrderReturnJourneyDetailsPage : ContentPage
    {
        private Grid DetailsGrid;
        private Label LabelStoreAddress;
        private Label StoreAddressValue;
        private Label LabelDeliveryInfo;
        private Label DeliveryInfoValue;
        private StackLayout line3;
        private Label LabelOrderInfo;
        private Label OrderInfoValue;
        private StackLayout line4;
        private Label labelFeatchDistance;
        private StackLayout stackDistance;
        private Label lblDistance;
        private Label lblDuration;
        private Label lblEta;
        private StackLayout line5;
        private Label ReturnInstruction;
        private StackLayout line7;
        private Button btnAtStore;
        private Button btnStartNavigation;

        /// <summary>
        /// Resources is assigned first because the later converter lookups read it. Of the eight
        /// auto-height rows in DetailsGrid, only rows 1 to 6 get content, so rows 0 and 7 stay
        /// empty. Rows 4 and 6 each hold two stacks bound to "Distance" through different
        /// converters, so which stack shows depends on the bound value.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "DistanceAvailableConverter", new DistanceAvailableConverter() },
                { "DistanceNotAvailableConverter", new DistanceNotAvailableConverter() }
            };
            BackgroundColor = Color.FromRgb(242, 242, 242);

            var rootGrid = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(9, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(scrollView, 0);

            var statusGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(15, 0, 15, 0),
                Style = (Style)GetStaticResource("StatusGridStackLayout")
            };
            statusGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(9, GridUnitType.Star) });
            statusGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            DetailsGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(15, 0, 15, 0),
                Style = (Style)GetStaticResource("StatusGridStackLayout")
            };
            Grid.SetRow(DetailsGrid, 0);
            for (int i = 0; i < 8; i++)
            {
                DetailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            // Store address
            LabelStoreAddress = CreateTitleLabel();
            StoreAddressValue = CreateValueLabel("VehicleMake");
            DetailsGrid.Children.Add(CreateInfoSection(1, LabelStoreAddress, StoreAddressValue, CreateSeparatorLine()));

            // Delivery info
            LabelDeliveryInfo = CreateTitleLabel();
            DeliveryInfoValue = CreateValueLabel("VehicleMake");
            line3 = CreateSeparatorLine();
            line3.IsVisible = true;
            DetailsGrid.Children.Add(CreateInfoSection(2, LabelDeliveryInfo, DeliveryInfoValue, line3));

            // Order info
            LabelOrderInfo = CreateTitleLabel();
            OrderInfoValue = CreateValueLabel("VehicleMake");
            line4 = CreateSeparatorLine();
            line4.IsVisible = true;
            DetailsGrid.Children.Add(CreateInfoSection(3, LabelOrderInfo, OrderInfoValue, line4));

            // Distance being fetched
            var fetchingDistanceStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 25, 0, 0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(fetchingDistanceStack, 4);
            fetchingDistanceStack.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Distance", converter: (IValueConverter)GetStaticResource("DistanceNotAvailableConverter")));

            labelFeatchDistance = new Label
            {
                Style = (Style)GetStaticResource("MediumTextStyle"),
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            labelFeatchDistance.SetBinding(Label.TextProperty, "FeachingDistanceLabel");
            Grid.SetColumn(labelFeatchDistance, 0);
            fetchingDistanceStack.Children.Add(labelFeatchDistance);
            fetchingDistanceStack.Children.Add(CreateSeparatorLine());
            DetailsGrid.Children.Add(fetchingDistanceStack);

            // Distance, duration and ETA
            var distanceAvailableStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 5, 0, 0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(distanceAvailableStack, 4);
            distanceAvailableStack.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Distance", converter: (IValueConverter)GetStaticResource("DistanceAvailableConverter")));

            var journeyGrid = new Grid
            {
                Margin = new Thickness(0, 15, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            journeyGrid.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Distance", converter: (IValueConverter)GetStaticResource("DistanceAvailableConverter")));
            journeyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Star) });
            journeyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Star) });

            stackDistance = CreateJourneyRowStack();
            Grid.SetRow(stackDistance, 0);
            var distanceGrid = CreateThreeColumnGrid();
            lblDistance = CreateJourneyLabel("MediumTextStyle");
            Grid.SetColumn(lblDistance, 0);
            distanceGrid.Children.Add(lblDistance);
            lblDuration = CreateJourneyLabel("AddressSmallTextStyle");
            lblDuration.SetBinding(Label.TextProperty, "Duration");
            Grid.SetColumn(lblDuration, 1);
            distanceGrid.Children.Add(lblDuration);
            var distanceValue = CreateJourneyLabel("AddressSmallTextStyle");
            distanceValue.SetBinding(Label.TextProperty, "Distance");
            Grid.SetColumn(distanceValue, 2);
            distanceGrid.Children.Add(distanceValue);
            stackDistance.Children.Add(distanceGrid);
            journeyGrid.Children.Add(stackDistance);

            var etaStack = CreateJourneyRowStack();
            Grid.SetRow(etaStack, 1);
            var etaGrid = CreateThreeColumnGrid();
            lblEta = CreateJourneyLabel("MediumTextStyle");
            Grid.SetColumn(lblEta, 0);
            etaGrid.Children.Add(lblEta);
            var etaValue = CreateJourneyLabel("AddressSmallTextStyle");
            etaValue.SetBinding(Label.TextProperty, "ETA");
            Grid.SetColumn(etaValue, 1);
            etaGrid.Children.Add(etaValue);
            etaStack.Children.Add(etaGrid);
            journeyGrid.Children.Add(etaStack);

            distanceAvailableStack.Children.Add(journeyGrid);
            line5 = CreateSeparatorLine();
            distanceAvailableStack.Children.Add(line5);
            DetailsGrid.Children.Add(distanceAvailableStack);

            // Return instruction
            var instructionStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 5, 0, 0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(instructionStack, 5);
            ReturnInstruction = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Style)GetStaticResource("SmallTextStyle")
            };
            instructionStack.Children.Add(ReturnInstruction);
            DetailsGrid.Children.Add(instructionStack);

            // Actions
            var actionStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(5),
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(actionStack, 6);
            line7 = CreateSeparatorLine();
            actionStack.Children.Add(line7);

            var buttonGrid = new Grid();
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

            btnAtStore = new Button
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                Style = (Style)GetStaticResource("ButtonStyle")
            };
            Grid.SetColumn(btnAtStore, 0);
            btnAtStore.Clicked += AtStoreButton_Clicked;
            buttonGrid.Children.Add(btnAtStore);

            btnStartNavigation = new Button
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                Style = (Style)GetStaticResource("ButtonStyle")
            };
            Grid.SetColumn(btnStartNavigation, 1);
            btnStartNavigation.Clicked += StartNavigationButton_Clicked;
            buttonGrid.Children.Add(btnStartNavigation);

            actionStack.Children.Add(buttonGrid);
            DetailsGrid.Children.Add(actionStack);

            statusGrid.Children.Add(DetailsGrid);
            scrollView.Content = statusGrid;
            rootGrid.Children.Add(scrollView);

            // Bottom bar
            var bottomStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = new Thickness(0),
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(bottomStack, 1);

            var chatIcon = new Image
            {
                IsVisible = false,
                Source = ImageSource.FromFile("icon_chat.png"),
                HeightRequest = 40,
                WidthRequest = 40,
                Margin = new Thickness(5, 5, 10, 5)
            };
            var chatTap = new TapGestureRecognizer();
            chatTap.Tapped += ChatIcon_Clicked;
            chatIcon.GestureRecognizers.Add(chatTap);
            bottomStack.Children.Add(chatIcon);

            var helpButton = new Button
            {
                TextColor = Color.FromRgb(242, 160, 44),
                Style = (Style)GetStaticResource("HelpButtonStyle"),
                Text = AppResources.lblHelp,
                ClassId = "Help",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 40,
                WidthRequest = 80,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            helpButton.Clicked += SupportIcon_Clicked;
            bottomStack.Children.Add(helpButton);

            var supportIcon = new Image
            {
                IsVisible = false,
                Source = ImageSource.FromFile("icon_support.png"),
                HeightRequest = 40,
                WidthRequest = 40,
                Margin = new Thickness(10, 5, 5, 5)
            };
            var supportTap = new TapGestureRecognizer();
            supportTap.Tapped += SupportIcon_Clicked;
            supportIcon.GestureRecognizers.Add(supportTap);
            bottomStack.Children.Add(supportIcon);

            rootGrid.Children.Add(bottomStack);

            Content = rootGrid;
        }

        /// <summary>
        /// Looks in the page's own Resources before Application.Current.Resources. For example,
        /// "DistanceAvailableConverter" is found on the page, while "ButtonStyle" must come from
        /// the application. A key found in neither throws KeyNotFoundException and aborts the
        /// layout build.
        /// </summary>
        private object GetStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            throw new KeyNotFoundException("StaticResource not found for key " + key);
        }

        private Label CreateTitleLabel()
        {
            return new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)GetStaticResource("MenuLabelStyle")
            };
        }

        /// <summary>
        /// Text binds by path to the BindingContext, and the three info sections here all pass
        /// "VehicleMake".
        /// </summary>
        private Label CreateValueLabel(string bindingPath)
        {
            var label = new Label
            {
                IsVisible = true,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)GetStaticResource("SmallTextStyle")
            };
            label.SetBinding(Label.TextProperty, bindingPath);
            return label;
        }

        /// <summary>
        /// Only sets the Grid.Row attached property, so the row applies once the caller adds the
        /// section to DetailsGrid. Children are stacked title, value, separator.
        /// </summary>
        private StackLayout CreateInfoSection(int row, Label title, Label value, StackLayout separator)
        {
            var section = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 2, 10, 0),
                Orientation = StackOrientation.Vertical
            };
            Grid.SetRow(section, row);
            section.Children.Add(title);
            section.Children.Add(value);
            section.Children.Add(separator);
            return section;
        }

        /// <summary>
        /// Each call returns a new one-unit-high grey stack, because one view instance can sit in
        /// only one parent.
        /// </summary>
        private StackLayout CreateSeparatorLine()
        {
            return new StackLayout
            {
                BackgroundColor = Color.FromRgb(143, 143, 143),
                Padding = new Thickness(0),
                HeightRequest = 1,
                Margin = new Thickness(0, 0, 0, 0)
            };
        }

        private StackLayout CreateJourneyRowStack()
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 0, 0, 0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
        }

        /// <summary>
        /// Three equal star columns each take a third of the width; the ETA row fills only the
        /// first two.
        /// </summary>
        private Grid CreateThreeColumnGrid()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            return grid;
        }

        /// <summary>
        /// Start alignment keeps the label to its text's size inside its column.
        /// </summary>
        private Label CreateJourneyLabel(string styleKey)
        {
            return new Label
            {
                Style = (Style)GetStaticResource(styleKey),
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
        }
    }
}
