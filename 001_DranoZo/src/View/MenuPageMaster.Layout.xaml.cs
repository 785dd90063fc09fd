/*
 * Builds the menu page in code: a title bar, a driver-name row and separator-topped icon menu
 * rows, placed above a version label.
 */
namespace DranoZo.View {
    using DranoZo.Converters;
    using DranoZo.Resx;
    using Xamarin.Forms;

    public partial class MenuPageMaster : ContentPage {
        private Label textTitle, lblDriverName, lblProfile, lblEarnings, lblPayment, lblSupport, lblChnagePassword, lblSettings, lblLogOut, lblUpdateApp, textAppVersion;
        private StackLayout StkDriverName, stkProfile, stkEarnings, stkPayment, stkSupport, stkChangePassword, stkSettings, stkLogout, stkUpdateApp;
        private Image iconAllSet;

        /// <summary>
        /// Styles are read from Application.Current.Resources by key, so those keys must exist
        /// before this runs.
        /// </summary>
        private void InitializeComponent() {
            Color brandColor = Color.FromHex("#1B75BC");
            Color separatorColor = Color.FromHex("#8F8F8F");

            Style StaticStyle(string key) => (Style)Application.Current.Resources[key];

            StackLayout CreateSeparator(Thickness margin) => new StackLayout {
                BackgroundColor = separatorColor,
                Padding = 0,
                HeightRequest = 1,
                Margin = margin
            };

            Grid CreateMenuGrid(Thickness margin, Image icon, string iconFile, Label label, string text) {
                var grid = new Grid {
                    Margin = margin,
                    Padding = 0,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8.5, GridUnitType.Star) });

                icon.Style = StaticStyle("MenuIcon");
                Grid.SetColumn(icon, 0);
                icon.Source = iconFile;
                icon.VerticalOptions = LayoutOptions.FillAndExpand;
                icon.HorizontalOptions = LayoutOptions.FillAndExpand;
                grid.Children.Add(icon);

                Grid.SetColumn(label, 1);
                label.Text = text;
                label.HorizontalTextAlignment = TextAlignment.Start;
                label.VerticalTextAlignment = TextAlignment.Center;
                label.Style = StaticStyle("MenuLabelStyle");
                label.Margin = new Thickness(5, 0, 0, 0);
                grid.Children.Add(label);

                return grid;
            }

            StackLayout CreateMenuItem(LayoutOptions verticalOptions, Thickness gridMargin, Image icon, string iconFile, Label label, string text) {
                var item = new StackLayout {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(10, 0, 10, 0),
                    Spacing = 0,
                    Padding = 5,
                    VerticalOptions = verticalOptions,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                item.Children.Add(CreateSeparator(new Thickness(0, 0, 0, 5)));
                item.Children.Add(CreateMenuGrid(gridMargin, icon, iconFile, label, text));
                return item;
            }

            Resources = new ResourceDictionary {
                { "DriverAvailableStatusConverter", new DriverAvailableStatusConverter() },
                { "DriverBusyStatusConverter", new DriverBusyStatusConverter() }
            };
            Title = "Master";
            Icon = "menu.png";

            var stkFoot = new StackLayout {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.FromHex("#F2F2F2")
            };

            var root = new Grid {
                Margin = 0,
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.7, GridUnitType.Star) });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.7, GridUnitType.Star) });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8.6, GridUnitType.Star) });

            var stkTitle = new StackLayout {
                BackgroundColor = brandColor,
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(stkTitle, 0);
            textTitle = new Label {
                Text = AppResources.MenuTitle,
                Style = StaticStyle("MediumTextStyle"),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            stkTitle.Children.Add(textTitle);
            root.Children.Add(stkTitle);

            StkDriverName = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10, 0, 10, 0),
                Spacing = 0,
                Padding = 5,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(StkDriverName, 1);
            lblDriverName = new Label {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = StaticStyle("MenuLabelStyle"),
                TextColor = brandColor,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            StkDriverName.Children.Add(lblDriverName);
            root.Children.Add(StkDriverName);

            var stkMain = new StackLayout {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0,
                Padding = 0,
                Margin = 0
            };
            Grid.SetRow(stkMain, 2);

            lblProfile = new Label();
            stkProfile = CreateMenuItem(LayoutOptions.StartAndExpand, new Thickness(0, 5, 0, 0), new Image(), "user.png", lblProfile, AppResources.MenuEditProfile);
            stkMain.Children.Add(stkProfile);

            lblEarnings = new Label();
            stkEarnings = CreateMenuItem(LayoutOptions.FillAndExpand, new Thickness(0), new Image(), "iconDollar.png", lblEarnings, AppResources.MenuEarnings);
            stkMain.Children.Add(stkEarnings);

            lblPayment = new Label();
            stkPayment = CreateMenuItem(LayoutOptions.FillAndExpand, new Thickness(0), new Image(), "iconBank.png", lblPayment, AppResources.MenuPayment);
            stkMain.Children.Add(stkPayment);

            lblSupport = new Label();
            stkSupport = CreateMenuItem(LayoutOptions.FillAndExpand, new Thickness(0), new Image(), "learningcenter.png", lblSupport, AppResources.MenuSupport);
            stkMain.Children.Add(stkSupport);

            lblChnagePassword = new Label();
            stkChangePassword = CreateMenuItem(LayoutOptions.FillAndExpand, new Thickness(0), new Image(), "changepassword.png", lblChnagePassword, AppResources.MenuChangePassword);
            stkMain.Children.Add(stkChangePassword);

            iconAllSet = new Image();
            lblSettings = new Label();
            stkSettings = CreateMenuItem(LayoutOptions.FillAndExpand, new Thickness(0), iconAllSet, "Setting.png", lblSettings, AppResources.MenuSettings);
            stkMain.Children.Add(stkSettings);

            lblLogOut = new Label();
            stkLogout = CreateMenuItem(LayoutOptions.FillAndExpand, new Thickness(0), new Image(), "logout.png", lblLogOut, AppResources.MenuLogOut);
            stkMain.Children.Add(stkLogout);

            lblUpdateApp = new Label();
            stkUpdateApp = CreateMenuItem(LayoutOptions.FillAndExpand, new Thickness(0), new Image(), "updateapp.png", lblUpdateApp, AppResources.MenuUpdateApplication);
            stkUpdateApp.Children.Add(CreateSeparator(new Thickness(0, 10, 0, 0)));
            stkMain.Children.Add(stkUpdateApp);

            root.Children.Add(stkMain);
            stkFoot.Children.Add(root);

            textAppVersion = new Label {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = StaticStyle("MediumTextStyle")
            };
            stkFoot.Children.Add(textAppVersion);

            Content = stkFoot;
        }
    }
}
