/*
 * Builds the vehicle confirmation page in code: a scrolling grid with a header, five vehicle
 * fields, and confirm and edit buttons, plus a hidden floating chat button layered over it. Each
 * field stacks a caption, a bound value label, a hidden picker or entry, and an error label, and
 * all but the licence plate field end in a grey separator. Small factory methods build these
 * pieces. Every style and color is looked up through FindResource.
 */
using DranoZo.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    public partial class ConfirmVehicleDetailsPage : ContentPage
    {
        private Label LableTitle, LableMessage, VehicleTypeError, VehicleMakeError, VehicleModelError, VehicleColorError, VehicleLicensePlateNoError;
        private Label labelVehicleType, labelVehicleMake, LabelVehicleModel, LabelVehicleColor, LabelVehicleLicensePlateNo;
        private Label textVehicleType, textVehicleMake, textVehicleModel, textVehicleColor, textVehicleLicensePlateNo;
        private Entry EntryVehicleMake, EntryVehicleModel, EntryVehicleLicensePlateNo;
        private Picker pickerVehicleType, pickerVehicleColor;
        private StackLayout line1, line2, line3, line4, line5;
        private Button btnConfirm, btnEdit;
        private FloatingButton ChatButton;

        /// <summary>
        /// The scroll view fills the whole absolute layout through proportional bounds. The chat
        /// button's position is proportional, at the right edge and 48% of the way down, while its
        /// 95 by 95 size stays in absolute units.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("FirstErrorConverter", new FirstErrorConverter());
            var firstErrorConverter = (IValueConverter)FindResource("FirstErrorConverter");

            var mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(15, 0, 15, 0)
            };
            for (int row = 0; row < 8; row++)
            {
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            // Header
            var headerStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 0, 0, 5),
                Spacing = 0,
                Padding = new Thickness(5),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            LableTitle = new Label
            {
                TextColor = (Color)FindResource("BlueColor"),
                Style = (Style)FindResource("MenuLabelStyle")
            };
            headerStack.Children.Add(LableTitle);
            LableMessage = new Label
            {
                Style = (Style)FindResource("MenuLabelStyle")
            };
            headerStack.Children.Add(LableMessage);
            line1 = new StackLayout
            {
                BackgroundColor = (Color)FindResource("BlueColor"),
                Padding = new Thickness(0),
                HeightRequest = 1,
                Margin = new Thickness(0, 10, 0, 0)
            };
            headerStack.Children.Add(line1);
            Grid.SetRow(headerStack, 0);
            mainGrid.Children.Add(headerStack);

            // Vehicle type
            var vehicleTypeStack = CreateFieldStack();
            labelVehicleType = CreateCaptionLabel();
            vehicleTypeStack.Children.Add(labelVehicleType);
            textVehicleType = CreateValueLabel("VehicleType");
            vehicleTypeStack.Children.Add(textVehicleType);
            pickerVehicleType = CreatePicker();
            pickerVehicleType.SelectedIndexChanged += pickerVehicleType_SelectedIndexChanged;
            vehicleTypeStack.Children.Add(pickerVehicleType);
            VehicleTypeError = CreateErrorLabel("UpdatedVehicleType", firstErrorConverter);
            vehicleTypeStack.Children.Add(VehicleTypeError);
            line2 = CreateSeparator();
            vehicleTypeStack.Children.Add(line2);
            Grid.SetRow(vehicleTypeStack, 1);
            mainGrid.Children.Add(vehicleTypeStack);

            // Vehicle make
            var vehicleMakeStack = CreateFieldStack();
            labelVehicleMake = CreateCaptionLabel();
            vehicleMakeStack.Children.Add(labelVehicleMake);
            textVehicleMake = CreateValueLabel("VehicleMake");
            vehicleMakeStack.Children.Add(textVehicleMake);
            EntryVehicleMake = CreateEntry("UpdatedVehicleMake");
            vehicleMakeStack.Children.Add(EntryVehicleMake);
            VehicleMakeError = CreateErrorLabel("UpdatedVehicleMake", firstErrorConverter);
            vehicleMakeStack.Children.Add(VehicleMakeError);
            line3 = CreateSeparator();
            vehicleMakeStack.Children.Add(line3);
            Grid.SetRow(vehicleMakeStack, 2);
            mainGrid.Children.Add(vehicleMakeStack);

            // Vehicle model
            var vehicleModelStack = CreateFieldStack();
            LabelVehicleModel = CreateCaptionLabel();
            vehicleModelStack.Children.Add(LabelVehicleModel);
            textVehicleModel = CreateValueLabel("VehicleModel");
            vehicleModelStack.Children.Add(textVehicleModel);
            EntryVehicleModel = CreateEntry("UpdatedVehicleModel");
            vehicleModelStack.Children.Add(EntryVehicleModel);
            VehicleModelError = CreateErrorLabel("UpdatedVehicleModel", firstErrorConverter);
            vehicleModelStack.Children.Add(VehicleModelError);
            line4 = CreateSeparator();
            vehicleModelStack.Children.Add(line4);
            Grid.SetRow(vehicleModelStack, 3);
            mainGrid.Children.Add(vehicleModelStack);

            // Vehicle color
            var vehicleColorStack = CreateFieldStack();
            LabelVehicleColor = CreateCaptionLabel();
            vehicleColorStack.Children.Add(LabelVehicleColor);
            textVehicleColor = CreateValueLabel("VehicleColor");
            vehicleColorStack.Children.Add(textVehicleColor);
            pickerVehicleColor = CreatePicker();
            pickerVehicleColor.SelectedIndexChanged += pickerVehicleColor_SelectedIndexChanged;
            vehicleColorStack.Children.Add(pickerVehicleColor);
            VehicleColorError = CreateErrorLabel("UpdatedVehicleColor", firstErrorConverter);
            vehicleColorStack.Children.Add(VehicleColorError);
            line5 = CreateSeparator();
            vehicleColorStack.Children.Add(line5);
            Grid.SetRow(vehicleColorStack, 4);
            mainGrid.Children.Add(vehicleColorStack);

            // License plate number
            var licensePlateStack = CreateFieldStack();
            LabelVehicleLicensePlateNo = CreateCaptionLabel();
            licensePlateStack.Children.Add(LabelVehicleLicensePlateNo);
            textVehicleLicensePlateNo = CreateValueLabel("VehicleLicensePlateNo");
            licensePlateStack.Children.Add(textVehicleLicensePlateNo);
            EntryVehicleLicensePlateNo = CreateEntry("UpdatedVehicleLicensePlateNo");
            licensePlateStack.Children.Add(EntryVehicleLicensePlateNo);
            VehicleLicensePlateNoError = CreateErrorLabel("UpdatedVehicleLicensePlateNo", firstErrorConverter);
            licensePlateStack.Children.Add(VehicleLicensePlateNoError);
            Grid.SetRow(licensePlateStack, 5);
            mainGrid.Children.Add(licensePlateStack);

            // Buttons
            var buttonGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0, 10, 0, 0)
            };
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

            btnConfirm = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Style = (Style)FindResource("ButtonStyle"),
                Margin = new Thickness(10, 0, 0, 10)
            };
            btnConfirm.Clicked += ButtonConfirm_Click;
            Grid.SetColumn(btnConfirm, 0);
            buttonGrid.Children.Add(btnConfirm);

            btnEdit = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Style = (Style)FindResource("ButtonStyle"),
                Margin = new Thickness(10, 0, 0, 10)
            };
            btnEdit.Clicked += ButtonEdit_Click;
            Grid.SetColumn(btnEdit, 1);
            buttonGrid.Children.Add(btnEdit);

            Grid.SetRow(buttonGrid, 6);
            mainGrid.Children.Add(buttonGrid);

            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = mainGrid
            };
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 1, 1, 1));

            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(scrollView);

            // Chat button
            ChatButton = new FloatingButton();
            ChatButton.IsVisible = false;
            string chatIcon = new PlatformImageExtension { SourceImage = "freshchatlogo1" }.ProvideValue(null);
            ChatButton.SetValue(Image.SourceProperty, (ImageSource)chatIcon);
            AbsoluteLayout.SetLayoutFlags(ChatButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(ChatButton, new Rectangle(1, 0.48, 95, 95));
            ChatButton.Margin = new Thickness(10);
            rootLayout.Children.Add(ChatButton);

            Content = rootLayout;
        }

        private object FindResource(string key)
        {
            // Looks in the page's own dictionary first, where InitializeComponent registers the
            // converter, and falls back to the application's resources for shared styles and
            // colors.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }

        private StackLayout CreateFieldStack()
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 2, 10, 0)
            };
        }

        private Label CreateCaptionLabel()
        {
            return new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)FindResource("MenuLabelStyle")
            };
        }

        private Label CreateValueLabel(string path)
        {
            var label = new Label
            {
                IsVisible = true,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)FindResource("MediumTextStyle")
            };
            // One-way binding to the named property of the page's BindingContext.
            label.SetBinding(Label.TextProperty, new Binding(path));
            return label;
        }

        private Picker CreatePicker()
        {
            // Pickers start hidden and get no items here.
            return new Picker
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0),
                TextColor = (Color)FindResource("BlueColor")
            };
        }

        private Entry CreateEntry(string path)
        {
            var entry = new Entry
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)FindResource("RoundEntry"),
                Placeholder = "Enter value"
            };
            // Two-way binding, so text typed here is written back to the matching Updated
            // property.
            entry.SetBinding(Entry.TextProperty, new Binding(path, BindingMode.TwoWay));
            return entry;
        }

        private Label CreateErrorLabel(string propertyName, IValueConverter converter)
        {
            var label = new Label
            {
                Style = (Style)FindResource("loginerrorLable"),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.End
            };
            // The path indexes the Errors member by property name, for example
            // "Errors[UpdatedVehicleMake]". The result goes through the converter passed in before
            // it is shown.
            label.SetBinding(Label.TextProperty, new Binding("Errors[" + propertyName + "]", converter: converter));
            return label;
        }

        private StackLayout CreateSeparator()
        {
            return new StackLayout
            {
                IsVisible = true,
                BackgroundColor = Color.FromRgb(143, 143, 143),
                Padding = new Thickness(0),
                HeightRequest = 1,
                Margin = new Thickness(0)
            };
        }
    }
}
