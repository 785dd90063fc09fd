/*
 * Builds the home page's view tree in code rather than XAML: a four-row grid holding a navigation
 * bar with profile and notification tap targets, an availability label and switch, a job summary
 * strip, a job list and an order list, a start button and an unavailable message. Several views
 * are placed in the same grid rows (the switch strip and job strip in row 1; both lists and the
 * message in row 2), so they overlap in those cells. The fields keep the controls and tap
 * recognizers that the rest of the partial class reads. Two nested template classes build list
 * rows whose labels bind to item properties by name and send taps back to page methods through
 * their root field.
 */
using Xamarin.Forms;

namespace DranoZo.View
{
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// All of these stay null until InitializeComponent has run.
        /// </summary>
        private Grid mainGrid, navGrid;
        private StackLayout navbottomlineStack, stackSwitch, jobselctionStatck, stackUserUnavailable;
        private TapGestureRecognizer profileButton, notificationButton;
        private Label textTitle, textUserStatus, textUserUnavailableMsg;
        private Switch switchUserStatus;
        private ListView joblist, oredrlist;
        private Button StartJob;

        /// <summary>
        /// Main rows are star-sized 1, 1, 6.8 and 1.3 out of 10.1, so row 2 (the lists) gets about
        /// 67% of the height and row 3 (the button) about 13%.
        /// </summary>
        private void InitializeComponent()
        {
            var accentColor = Color.FromHex("#1B75BC");
            var labelTitleStyle = (Style)Application.Current.Resources["LabelTitleStyle"];
            var buttonStyle = (Style)Application.Current.Resources["ButtonStyle"];

            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.LightGray;

            var pageStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6.8, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.3, GridUnitType.Star) });

            // Navigation bar
            var navStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White
            };
            Grid.SetRow(navStack, 0);

            navGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            navGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(9.8, GridUnitType.Star) });
            navGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });

            var navBarStack = new StackLayout { Orientation = StackOrientation.Vertical };
            Grid.SetRow(navBarStack, 0);

            var navBarGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5.5, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            navBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });

            var profileStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 5, 0, 0)
            };
            Grid.SetColumn(profileStack, 0);
            profileButton = new TapGestureRecognizer();
            var profileImage = new Image
            {
                Source = "user.png",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
                HeightRequest = 22,
                WidthRequest = 22
            };
            profileImage.GestureRecognizers.Add(profileButton);
            profileStack.Children.Add(profileImage);
            navBarGrid.Children.Add(profileStack);

            var titleStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 5, 15, 0)
            };
            Grid.SetColumn(titleStack, 2);
            textTitle = new Label
            {
                Style = labelTitleStyle,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            titleStack.Children.Add(textTitle);
            navBarGrid.Children.Add(titleStack);

            var notificationStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 5, 0, 0)
            };
            Grid.SetColumn(notificationStack, 5);
            notificationButton = new TapGestureRecognizer();
            var notificationImage = new Image
            {
                Source = "notification.png",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
                HeightRequest = 20,
                WidthRequest = 20
            };
            notificationImage.GestureRecognizers.Add(notificationButton);
            notificationStack.Children.Add(notificationImage);
            navBarGrid.Children.Add(notificationStack);

            navBarStack.Children.Add(navBarGrid);
            navGrid.Children.Add(navBarStack);

            navbottomlineStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(5),
                BackgroundColor = accentColor
            };
            Grid.SetRow(navbottomlineStack, 1);
            navGrid.Children.Add(navbottomlineStack);

            navStack.Children.Add(navGrid);
            mainGrid.Children.Add(navStack);

            // Availability switch
            stackSwitch = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(stackSwitch, 1);

            var statusGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(statusGrid, 1);
            statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            textUserStatus = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Style = labelTitleStyle,
                Margin = new Thickness(10, 5, 10, 10)
            };
            Grid.SetColumn(textUserStatus, 0);
            statusGrid.Children.Add(textUserStatus);

            switchUserStatus = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            switchUserStatus.Toggled += Anynonmous_Toggled;
            Grid.SetColumn(switchUserStatus, 1);
            statusGrid.Children.Add(switchUserStatus);

            stackSwitch.Children.Add(statusGrid);
            mainGrid.Children.Add(stackSwitch);

            // Current job summary
            jobselctionStatck = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 0, 5, 0)
            };
            Grid.SetRow(jobselctionStatck, 1);

            var jobGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(jobGrid, 1);
            jobGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            jobGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            jobGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

            var jobNumberLabel = new Label
            {
                Text = "JobNo.1",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = accentColor,
                Style = labelTitleStyle,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetColumn(jobNumberLabel, 0);
            jobGrid.Children.Add(jobNumberLabel);

            var startTimeStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(startTimeStack, 1);
            var startTimeGrid = new Grid { Margin = new Thickness(0, 10, 0, 0) };
            startTimeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Star) });
            startTimeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4, GridUnitType.Star) });
            var startTimeValue = new Label
            {
                Text = "04:55pm",
                Style = labelTitleStyle,
                TextColor = accentColor
            };
            Grid.SetRow(startTimeValue, 0);
            Grid.SetColumn(startTimeValue, 1);
            startTimeGrid.Children.Add(startTimeValue);
            var startTimeCaption = new Label
            {
                Text = "StartTime",
                Font = Font.SystemFontOfSize(NamedSize.Small),
                TextColor = Color.Gray,
                FontSize = 10
            };
            Grid.SetRow(startTimeCaption, 1);
            Grid.SetColumn(startTimeCaption, 1);
            startTimeGrid.Children.Add(startTimeCaption);
            startTimeStack.Children.Add(startTimeGrid);
            jobGrid.Children.Add(startTimeStack);

            var endTimeStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(endTimeStack, 2);
            var endTimeGrid = new Grid { Margin = new Thickness(0, 10, 0, 0) };
            endTimeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Star) });
            endTimeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4, GridUnitType.Star) });
            var endTimeValue = new Label
            {
                Text = "6:40pm",
                Style = labelTitleStyle,
                TextColor = accentColor
            };
            Grid.SetRow(endTimeValue, 0);
            Grid.SetColumn(endTimeValue, 1);
            endTimeGrid.Children.Add(endTimeValue);
            var endTimeCaption = new Label
            {
                Text = "EndTime",
                Font = Font.SystemFontOfSize(NamedSize.Small),
                TextColor = Color.Gray,
                FontSize = 10
            };
            Grid.SetRow(endTimeCaption, 1);
            Grid.SetColumn(endTimeCaption, 1);
            endTimeGrid.Children.Add(endTimeCaption);
            endTimeStack.Children.Add(endTimeGrid);
            jobGrid.Children.Add(endTimeStack);

            jobselctionStatck.Children.Add(jobGrid);
            mainGrid.Children.Add(jobselctionStatck);

            // Job list
            joblist = new ListView
            {
                RowHeight = 350,
                BackgroundColor = Color.White,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Black,
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(joblist, 2);
            Grid.SetRowSpan(joblist, 2);
            joblist.ItemTapped += joblist_Tapped;
            var jobTemplateLoader = new JobCellTemplate();
            var jobTemplate = new DataTemplate(jobTemplateLoader.LoadDataTemplate);
            jobTemplateLoader.parentValues = new object[] { jobTemplate, joblist, mainGrid, pageStack, this };
            jobTemplateLoader.root = this;
            joblist.ItemTemplate = jobTemplate;
            mainGrid.Children.Add(joblist);

            // Order list
            oredrlist = new ListView
            {
                RowHeight = 225,
                BackgroundColor = Color.White,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Color.Black,
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(oredrlist, 2);
            oredrlist.ItemTapped += joblist_Tapped;
            var orderTemplateLoader = new OrderCellTemplate();
            var orderTemplate = new DataTemplate(orderTemplateLoader.LoadDataTemplate);
            orderTemplateLoader.parentValues = new object[] { orderTemplate, oredrlist, mainGrid, pageStack, this };
            orderTemplateLoader.root = this;
            oredrlist.ItemTemplate = orderTemplate;
            mainGrid.Children.Add(oredrlist);

            // Start job button
            StartJob = new Button
            {
                Margin = new Thickness(10, 10, 10, 20),
                Style = buttonStyle
            };
            Grid.SetRow(StartJob, 3);
            StartJob.Clicked += StartJob_Clicked;
            mainGrid.Children.Add(StartJob);

            // Unavailable message
            stackUserUnavailable = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20, 20, 20, 0)
            };
            Grid.SetRow(stackUserUnavailable, 2);
            textUserUnavailableMsg = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Black
            };
            stackUserUnavailable.Children.Add(textUserUnavailableMsg);
            mainGrid.Children.Add(stackUserUnavailable);

            pageStack.Children.Add(mainGrid);
            Content = pageStack;
        }

        /// <summary>
        /// Job row template: pickup place, job number, pickup date and time, order count and the
        /// accept button, which runs Accept_Clicked(sender) on the page.
        /// </summary>
        private sealed class JobCellTemplate
        {
            internal object[] parentValues;
            /// <summary>
            /// Must be set before rows are realized, because OrderCellTemplate reads root's handler
            /// while building each cell.
            /// </summary>
            internal HomePage root;

            /// <summary>
            /// DataTemplate calls this once per realized row, so every row gets its own grid,
            /// labels and button.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid { Margin = new Thickness(0, 10, 0, 0) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
                var left = new StackLayout { Margin = new Thickness(15, 0, 0, 0) };
                left.Children.Add(new Label { Text = "PICKUP", TextColor = Color.FromHex("#1b75bc") });
                left.Children.Add(BoundLabel("PickUpLocation"));
                var right = new StackLayout();
                foreach (var path in new[] { "JobId", "PickUpDate", "PickUpDay", "PickUpTime", "NOofOrders" })
                    right.Children.Add(BoundLabel(path));
                grid.Children.Add(left, 0, 0);
                grid.Children.Add(right, 1, 0);
                var accept = new Button { Text = "ACCEPT JOB", Margin = new Thickness(10, 0, 10, 0), Style = (Style)Application.Current.Resources["ButtonStyle"] };
                // The lambda reads root when the button is clicked, not when the cell is built.
                accept.Clicked += (sender, e) => root.Accept_Clicked(sender);
                // Left 0, right 2, top 1, bottom 2 makes the button span both columns of an
                // implicit second row.
                grid.Children.Add(accept, 0, 2, 1, 2);
                return new ViewCell { View = grid };
            }
        }

        /// <summary>
        /// Order row template: order number, meeting point, pickup place, the pickup tick box
        /// (checkButton_Clicked), job number, pickup and drop times.
        /// </summary>
        private sealed class OrderCellTemplate
        {
            internal object[] parentValues;
            internal HomePage root;

            internal object LoadDataTemplate()
            {
                var grid = new Grid { Margin = new Thickness(0, 10, 0, 0) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
                var left = new StackLayout { Margin = new Thickness(15, 0, 0, 0) };
                left.Children.Add(BoundLabel("OrderNo"));
                left.Children.Add(BoundLabel("PickUpMeetName"));
                left.Children.Add(BoundLabel("PickUpLocation"));
                var imgCheck = new Image { Source = "uncheckbox.png", HorizontalOptions = LayoutOptions.Start };
                var checkButton = new TapGestureRecognizer();
                // Subscribes the page's handler at cell creation, so a null root throws here.
                checkButton.Tapped += root.checkButton_Clicked;
                imgCheck.GestureRecognizers.Add(checkButton);
                left.Children.Add(imgCheck);
                var right = new StackLayout();
                foreach (var path in new[] { "JobId", "PickUpTime", "DropTime" })
                    right.Children.Add(BoundLabel(path));
                grid.Children.Add(left, 0, 0);
                grid.Children.Add(right, 1, 0);
                return new ViewCell { View = grid };
            }
        }

        /// <summary>
        /// The path resolves against the cell's BindingContext, which the ListView sets to the
        /// row's item.
        /// </summary>
        private static Label BoundLabel(string path)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, path);
            return label;
        }
    }
}
