/*
 * Builds the page's layout in code. A scrolling column holds a title, seven tappable reason rows,
 * a hidden comment editor, a take-photo button and a hidden photo preview with a close image.
 * Below it, a footer holds a close-order button and a slide control, and both call
 * btnCloseOrder_Click. A grid splits the height 8:2 between the scrolling column and the footer.
 * The fields keep references to the created controls after InitializeComponent returns.
 */
using DranoZo.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    public partial class CloseOrderReturnReason : ContentPage
    {
        Label lblLeftatPackageTitle;
        StackLayout StackCustomerUnreachable;
        Image imgCustomerUnreachable;
        Label lblswtchCustomerUnreachable;
        StackLayout StackPackageContents;
        Image imgPackageContents;
        Label lblswtchPackageContents;
        StackLayout StackPackageDamage;
        Image imgPackageDamage;
        Label lblswtchPackageDamage;
        StackLayout StackLeftatdoor;
        Image imgLeftatfrontdoor;
        Label lblLeftatfrontdoor;
        StackLayout StackLeftWithSomeoneElse;
        Image imgLeftwithsomeoneElse;
        Label lblLeftwithsomeoneElse;
        StackLayout StackLeftatfrontDesk;
        Image imgLeftatfrontdesk;
        Label lblLeftatfrontdesk;
        StackLayout StackAgeVerification;
        Image imgAgeVerification;
        Label lblAgeVerification;
        Editor edtComment;
        Label lblDeliveryUnattentedTakePhoto;
        Button BtnTakePhoto;
        AbsoluteLayout ImgContainer;
        Image ImgDeliveryProof;
        Image CloseButton;
        Button btnCloseOrder;
        StackLayout SlideToCompleteOrderButton;
        Label label_SlideToCompleteOrder;

        /// <summary>
        /// The editor and photo container start hidden; nothing here makes them visible.
        /// </summary>
        private void InitializeComponent()
        {
            #region Reasons
            var reasonsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            lblLeftatPackageTitle = new Label
            {
                Style = FindStaticResource<Style>("MediumTextStyle"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = "Bold",
                Margin = new Thickness(10, 10, 10, 10)
            };
            reasonsLayout.Children.Add(lblLeftatPackageTitle);

            StackCustomerUnreachable = CreateReasonRow(out imgCustomerUnreachable, out lblswtchCustomerUnreachable);
            reasonsLayout.Children.Add(StackCustomerUnreachable);

            StackPackageContents = CreateReasonRow(out imgPackageContents, out lblswtchPackageContents);
            reasonsLayout.Children.Add(StackPackageContents);

            StackPackageDamage = CreateReasonRow(out imgPackageDamage, out lblswtchPackageDamage);
            reasonsLayout.Children.Add(StackPackageDamage);

            StackLeftatdoor = CreateReasonRow(out imgLeftatfrontdoor, out lblLeftatfrontdoor);
            reasonsLayout.Children.Add(StackLeftatdoor);

            StackLeftWithSomeoneElse = CreateReasonRow(out imgLeftwithsomeoneElse, out lblLeftwithsomeoneElse);
            reasonsLayout.Children.Add(StackLeftWithSomeoneElse);

            StackLeftatfrontDesk = CreateReasonRow(out imgLeftatfrontdesk, out lblLeftatfrontdesk);
            reasonsLayout.Children.Add(StackLeftatfrontDesk);

            StackAgeVerification = CreateReasonRow(out imgAgeVerification, out lblAgeVerification);
            reasonsLayout.Children.Add(StackAgeVerification);
            #endregion

            #region Comment and photo
            edtComment = new Editor
            {
                IsVisible = false,
                BackgroundColor = Color.AliceBlue,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Style = FindStaticResource<Style>("RoundEditor")
            };
            reasonsLayout.Children.Add(edtComment);

            lblDeliveryUnattentedTakePhoto = new Label
            {
                Style = FindStaticResource<Style>("MediumFontGB"),
                Margin = new Thickness(10, 15, 10, 15),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            reasonsLayout.Children.Add(lblDeliveryUnattentedTakePhoto);

            BtnTakePhoto = new Button
            {
                ClassId = "TakePhoto",
                Text = DranoZo.Resx.AppResources.lblTakeDeliveryPhoto,
                Style = FindStaticResource<Style>("TransparentBlueButtonStyle"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(70, 15, 70, 10)
            };
            BtnTakePhoto.Clicked += BtnTakePhoto_Clicked;
            reasonsLayout.Children.Add(BtnTakePhoto);

            ImgContainer = new AbsoluteLayout
            {
                IsVisible = false
            };

            ImgDeliveryProof = new Image
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Aspect = Aspect.AspectFill,
                BackgroundColor = FindStaticResource<Color>("BackGroundGrayColor")
            };
            AbsoluteLayout.SetLayoutFlags(ImgDeliveryProof, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(ImgDeliveryProof, new Rectangle(0, 1, 1, 1));
            ImgContainer.Children.Add(ImgDeliveryProof);

            string closeImage = new PlatformImageExtension { SourceImage = "white_close_button" }.ProvideValue(null);
            CloseButton = new Image
            {
                Source = closeImage,
                Margin = new Thickness(1)
            };
            AbsoluteLayout.SetLayoutFlags(CloseButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(CloseButton, new Rectangle(0.98, 0.025, 25, 25));
            var closeTap = new TapGestureRecognizer();
            closeTap.Tapped += CloseButton_Tapped;
            CloseButton.GestureRecognizers.Add(closeTap);
            ImgContainer.Children.Add(CloseButton);

            reasonsLayout.Children.Add(ImgContainer);
            #endregion

            var scroll = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = reasonsLayout
            };
            Grid.SetRow(scroll, 0);

            #region Footer
            var footerLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(footerLayout, 1);

            btnCloseOrder = new Button
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5),
                Style = FindStaticResource<Style>("ButtonStyle")
            };
            Grid.SetColumn(btnCloseOrder, 0);
            btnCloseOrder.Clicked += btnCloseOrder_Click;
            footerLayout.Children.Add(btnCloseOrder);

            SlideToCompleteOrderButton = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 0),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var slider = new SlideToActView
            {
                HeightRequest = 55
            };
            slider.SlideCompleted += btnCloseOrder_Click;

            var thumb = new Frame
            {
                CornerRadius = 5f,
                HasShadow = false,
                BackgroundColor = FindStaticResource<Color>("BlueColor"),
                Padding = new Thickness(0),
                Content = new Image
                {
                    Source = "right_arrow.png",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 45,
                    WidthRequest = 45
                }
            };
            slider.SetValue(SlideToActView.ThumbProperty, thumb);

            label_SlideToCompleteOrder = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = FindStaticResource<Style>("SliderTextStyle"),
                TextColor = Color.White
            };
            var trackBar = new Frame
            {
                CornerRadius = 5f,
                HasShadow = false,
                BackgroundColor = FindStaticResource<Color>("BlueColor"),
                Padding = new Thickness(0),
                Content = label_SlideToCompleteOrder
            };
            slider.SetValue(SlideToActView.TrackBarProperty, trackBar);

            var fillBar = new Frame
            {
                CornerRadius = 10f,
                HasShadow = false,
                BackgroundColor = FindStaticResource<Color>("LightBlueColor"),
                Padding = new Thickness(0)
            };
            slider.SetValue(SlideToActView.FillBarProperty, fillBar);

            SlideToCompleteOrderButton.Children.Add(slider);
            footerLayout.Children.Add(SlideToCompleteOrderButton);
            #endregion

            var mainGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            mainGrid.Children.Add(scroll);
            mainGrid.Children.Add(footerLayout);

            var mainLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5),
                Padding = new Thickness(5)
            };
            mainLayout.Children.Add(mainGrid);

            Content = mainLayout;
        }

        /// <summary>
        /// Builds one reason row and returns the outer StackLayout. The image and label are handed
        /// back through out parameters so the caller can store them in fields. A single tap on the
        /// 25x25 outline-circle image raises RadioButtonTapped. The label itself has no gesture
        /// recognizer.
        /// </summary>
        StackLayout CreateReasonRow(out Image radioImage, out Label reasonLabel)
        {
            radioImage = new Image
            {
                Source = "circleoutline.png",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 25,
                WidthRequest = 25
            };
            Grid.SetColumn(radioImage, 0);
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += RadioButtonTapped;
            radioImage.GestureRecognizers.Add(tap);

            reasonLabel = new Label
            {
                Style = FindStaticResource<Style>("MediumTextStyle"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(reasonLabel, 1);

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0
            };
            // The 2:8 star widths give the image a fifth of the row and the label the rest.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            grid.Children.Add(radioImage);
            grid.Children.Add(reasonLabel);

            var row = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Margin = new Thickness(0, 10, 0, 10)
            };
            row.Children.Add(grid);
            return row;
        }

        /// <summary>
        /// Looks in the page's own Resources first and then in Application.Current.Resources. The
        /// cast throws if the stored value is not a T.
        /// </summary>
        T FindStaticResource<T>(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }
    }
}
