namespace DranoZo.View {
    using System;
    using System.Linq;
    using SignaturePad.Forms;
    using DranoZo.Controls;
    using DranoZo.Resx;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;


    public partial class OrderDropConfirmationPage : ContentPage {
        private Label textCustomerName, textCustomerAddress, lblContactlessNote, textnote, textAgeVerificationInfo, textAgeVerificationDate, CountDownTime;
        private Label LabelOrderReturnDisableMessage, label_SlideToCloseOrder, label_SlideToCompleteOrder, label_SlideToReturnOrder;
        private StackLayout signaturepadStack, stackAlcoholCheck, stackCheckBox, TimerStack, TimerOrderReturnDisable;
        private StackLayout SlideToCloseOrderButton, OrderCompleteSlideButton, OrderReturnSlideButton;
        private SignaturePadView signaturepadView;
        private Image SignImage, ImgDeliveryProof, CloseButton;
        private Switch AgeSwitch;
        private AbsoluteLayout ImgContainer;
        private Button BtnTakePhoto;
        private Grid CommentStack;
        private Editor edtComment;


        private void InitializeComponent() {
            BackgroundColor = Color.FromHex("#F2F2F2");

            var rootGrid = new Grid {
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(9, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var mainStack = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };
            Grid.SetRow(mainStack, 0);

            var scrollView = new ScrollView {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 0, -10)
            };

            var contentStack = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0)
            };

            // Customer header
            var headerGrid = new Grid {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(20, 0, 20, 0)
            };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            var customerStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(customerStack, 0);

            textCustomerName = new Label {
                Style = FindResource<Style>("CustomerNameLabel"),
                Margin = new Thickness(0, 5, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            customerStack.Children.Add(textCustomerName);

            textCustomerAddress = new Label {
                Style = FindResource<Style>("CustomerAddressLabel"),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            AddTapHandler(textCustomerAddress, ClipboardGestureRecognizer_Tapped);
            customerStack.Children.Add(textCustomerAddress);
            headerGrid.Children.Add(customerStack);

            var navigationImage = new Image {
                Source = "icon_nav.png",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 45,
                WidthRequest = 45,
                Margin = new Thickness(0)
            };
            Grid.SetColumn(navigationImage, 1);
            AddTapHandler(navigationImage, OnNavigationButtonTapped);
            headerGrid.Children.Add(navigationImage);
            contentStack.Children.Add(headerGrid);

            // Contact actions
            var actionsGrid = new Grid {
                Margin = new Thickness(25, 3, 25, 5),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            for (int column = 0; column < 4; column++) {
                actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            }
            actionsGrid.Children.Add(CreateActionIcon("icon_nav.png", 0, false, OnNavigationButtonTapped));
            actionsGrid.Children.Add(CreateActionIcon("icon_SMS.png", 1, true, OnSmsButtonTapped));
            actionsGrid.Children.Add(CreateActionIcon("icon_phone.png", 2, true, OnCallButtonTapped));
            actionsGrid.Children.Add(CreateActionIcon("Delay.png", 3, false, ReportDealy_Clicked));
            contentStack.Children.Add(actionsGrid);

            // Notes
            textnote = new Label {
                Margin = new Thickness(20, 5, 20, 0),
                Style = FindResource<Style>("NoteLabelItalic"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(textnote, 2);
            Grid.SetColumn(textnote, 0);
            contentStack.Children.Add(textnote);

            lblContactlessNote = new Label {
                Style = FindResource<Style>("CustomerAddressLabel"),
                Margin = new Thickness(20, 5, 20, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            contentStack.Children.Add(lblContactlessNote);

            // Signature
            signaturepadStack = new StackLayout {
                IsVisible = true,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20, 10, 20, 0),
                BackgroundColor = Color.White
            };
            Grid.SetRow(signaturepadStack, 3);

            signaturepadView = new SignaturePadView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                CaptionTextColor = Color.FromHex("#ADADAD"),
                StrokeColor = Color.Black,
                StrokeWidth = 2f
            };
            signaturepadView.StrokeCompleted += SignaturepadView_StrokeCompleted;
            signaturepadView.Cleared += SignaturepadView_Cleared;
            signaturepadStack.Children.Add(signaturepadView);

            SignImage = new Image {
                IsVisible = false,
                Margin = new Thickness(0, 10, 0, 10)
            };
            signaturepadStack.Children.Add(SignImage);
            contentStack.Children.Add(signaturepadStack);

            // Age verification
            stackAlcoholCheck = new StackLayout {
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var ageTitleLabel = new Label {
                Style = FindResource<Style>("AgeTitleLabel"),
                Text = AppResources.TitleAgeVerification,
                Margin = new Thickness(15, 0, 15, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            stackAlcoholCheck.Children.Add(ageTitleLabel);

            stackCheckBox = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 4, 0, 0),
                Padding = new Thickness(20, 10, 10, 10),
                Spacing = 0,
                BackgroundColor = Color.FromHex("#E5E5E5")
            };

            var ageTextStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Spacing = 0
            };

            textAgeVerificationInfo = new Label {
                Text = AppResources.TitleAgeVerificationInstruction,
                Style = FindResource<Style>("AgeIstructionLabel"),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            ageTextStack.Children.Add(textAgeVerificationInfo);

            textAgeVerificationDate = new Label {
                Style = FindResource<Style>("AgeDateLabel"),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            ageTextStack.Children.Add(textAgeVerificationDate);
            stackCheckBox.Children.Add(ageTextStack);

            AgeSwitch = new Switch {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            AgeSwitch.Toggled += AgeSwitch_Toggled;

            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            var onState = new VisualState { Name = "On" };
            onState.Setters.Add(new Setter { Property = Switch.ThumbColorProperty, Value = Color.White });
            onState.Setters.Add(new Setter { Property = Switch.OnColorProperty, Value = Color.FromHex("#34C759") });
            commonStates.States.Add(onState);
            var offState = new VisualState { Name = "Off" };
            offState.Setters.Add(new Setter { Property = Switch.ThumbColorProperty, Value = Color.White });
            offState.Setters.Add(new Setter { Property = Switch.OnColorProperty, Value = Color.FromHex("#34C759") });
            commonStates.States.Add(offState);
            VisualStateManager.GetVisualStateGroups(AgeSwitch).Add(commonStates);

            stackCheckBox.Children.Add(AgeSwitch);
            stackAlcoholCheck.Children.Add(stackCheckBox);
            contentStack.Children.Add(stackAlcoholCheck);

            // Delivery photo
            BtnTakePhoto = new Button {
                ClassId = "TakePhoto",
                Text = AppResources.lblTakeDeliveryPhoto,
                Style = FindResource<Style>("TransparentBlueButtonStyle"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(70, 15, 70, 10)
            };
            BtnTakePhoto.Clicked += BtnTakePhoto_Clicked;
            contentStack.Children.Add(BtnTakePhoto);

            ImgContainer = new AbsoluteLayout {
                IsVisible = false,
                Margin = new Thickness(10, 10, 10, 10)
            };

            ImgDeliveryProof = new Image {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Aspect = Aspect.AspectFill,
                BackgroundColor = FindResource<Color>("BackGroundGrayColor")
            };
            AbsoluteLayout.SetLayoutFlags(ImgDeliveryProof, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(ImgDeliveryProof, new Rectangle(0, 1, 1, 1));
            ImgContainer.Children.Add(ImgDeliveryProof);

            var closeImageExtension = new PlatformImageExtension { SourceImage = "white_close_button" };
            CloseButton = new Image {
                Source = ((IMarkupExtension<string>)closeImageExtension).ProvideValue(null),
                Margin = new Thickness(1)
            };
            AbsoluteLayout.SetLayoutFlags(CloseButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(CloseButton, new Rectangle(0.98, 0.025, 25, 25));
            AddTapHandler(CloseButton, TapGestureRecognizer_Tapped);
            ImgContainer.Children.Add(CloseButton);
            contentStack.Children.Add(ImgContainer);

            // Comment
            CommentStack = new Grid {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Margin = new Thickness(10, 0, 10, 0)
            };
            Grid.SetRow(CommentStack, 3);
            CommentStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            edtComment = new Editor {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Style = FindResource<Style>("RoundEditor")
            };
            Grid.SetRow(edtComment, 0);
            CommentStack.Children.Add(edtComment);
            contentStack.Children.Add(CommentStack);

            // Timers
            TimerStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10, 5, 10, 0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            CountDownTime = new Label {
                Style = FindResource<Style>("TimerLabelStyle"),
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(CountDownTime, 0);
            TimerStack.Children.Add(CountDownTime);
            contentStack.Children.Add(TimerStack);

            TimerOrderReturnDisable = new StackLayout {
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10, 5, 10, 0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            LabelOrderReturnDisableMessage = new Label {
                Style = FindResource<Style>("SmallTextStyle"),
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(LabelOrderReturnDisableMessage, 0);
            TimerOrderReturnDisable.Children.Add(LabelOrderReturnDisableMessage);
            contentStack.Children.Add(TimerOrderReturnDisable);

            scrollView.Content = contentStack;
            mainStack.Children.Add(scrollView);

            // Slide actions
            var slidersStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10, 10, 10, 10),
                Spacing = 0,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            SlideToCloseOrderButton = new StackLayout {
                Margin = new Thickness(0, 10, 0, 0),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            label_SlideToCloseOrder = new Label();
            SlideToCloseOrderButton.Children.Add(CreateSlideToActView(label_SlideToCloseOrder, SlideToCloseOrder_ActionDone));
            slidersStack.Children.Add(SlideToCloseOrderButton);

            OrderCompleteSlideButton = new StackLayout {
                Margin = new Thickness(0, 20, 0, 0),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            label_SlideToCompleteOrder = new Label();
            OrderCompleteSlideButton.Children.Add(CreateSlideToActView(label_SlideToCompleteOrder, OrderDropCompleteClick_Clicked));
            slidersStack.Children.Add(OrderCompleteSlideButton);

            OrderReturnSlideButton = new StackLayout {
                IsVisible = false,
                Margin = new Thickness(0, 10, 0, 0),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            label_SlideToReturnOrder = new Label();
            OrderReturnSlideButton.Children.Add(CreateSlideToActView(label_SlideToReturnOrder, BtnReturnOrder_Clicked));
            slidersStack.Children.Add(OrderReturnSlideButton);

            mainStack.Children.Add(slidersStack);
            rootGrid.Children.Add(mainStack);

            // Footer
            var footerStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = new Thickness(0),
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(footerStack, 1);

            var chatImage = new Image {
                IsVisible = false,
                Source = "icon_chat.png",
                HeightRequest = 40,
                WidthRequest = 40,
                Margin = new Thickness(5, 0, 10, 0)
            };
            AddTapHandler(chatImage, ChatIcon_Clicked);
            footerStack.Children.Add(chatImage);

            var helpButton = new Button {
                TextColor = Color.FromHex("#F2A02C"),
                Style = FindResource<Style>("HelpButtonStyle"),
                ClassId = "Help",
                Text = AppResources.lblHelp,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 40,
                WidthRequest = 80,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            helpButton.Clicked += SupportIcon_Clicked;
            footerStack.Children.Add(helpButton);

            var supportImage = new Image {
                IsVisible = false,
                Source = "icon_support.png",
                HeightRequest = 40,
                WidthRequest = 40,
                Margin = new Thickness(10, 0, 5, 0)
            };
            AddTapHandler(supportImage, SupportIcon_Clicked);
            footerStack.Children.Add(supportImage);

            rootGrid.Children.Add(footerStack);
            Content = rootGrid;
        }

        private static T FindResource<T>(string key) {
            return (T)Application.Current.Resources[key];
        }

        private static void AddTapHandler(global::Xamarin.Forms.View view, EventHandler tapped) {
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += tapped;
            view.GestureRecognizers.Add(tapGesture);
        }

        private static Image CreateActionIcon(string source, int column, bool isVisible, EventHandler tapped) {
            var icon = new Image {
                IsVisible = isVisible,
                Source = source,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 45,
                WidthRequest = 45,
                Margin = new Thickness(0)
            };
            Grid.SetColumn(icon, column);
            AddTapHandler(icon, tapped);
            return icon;
        }

        private static SlideToActView CreateSlideToActView(Label trackLabel, EventHandler slideCompleted) {
            var slider = new SlideToActView { HeightRequest = 55 };
            slider.SlideCompleted += slideCompleted;

            var thumb = new Frame {
                CornerRadius = 5,
                HasShadow = false,
                BackgroundColor = FindResource<Color>("BlueColor"),
                Padding = new Thickness(0),
                Content = new Image {
                    Source = "right_arrow.png",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 45,
                    WidthRequest = 45
                }
            };
            slider.SetValue(SlideToActView.ThumbProperty, thumb);

            trackLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            trackLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            trackLabel.Style = FindResource<Style>("SliderTextStyle");
            trackLabel.TextColor = Color.White;
            var trackBar = new Frame {
                CornerRadius = 5,
                HasShadow = false,
                BackgroundColor = FindResource<Color>("BlueColor"),
                Padding = new Thickness(0),
                Content = trackLabel
            };
            slider.SetValue(SlideToActView.TrackBarProperty, trackBar);

            var fillBar = new Frame {
                CornerRadius = 10,
                HasShadow = false,
                BackgroundColor = FindResource<Color>("LightBlueColor"),
                Padding = new Thickness(0)
            };
            slider.SetValue(SlideToActView.FillBarProperty, fillBar);

            return slider;
        }
    }
}
