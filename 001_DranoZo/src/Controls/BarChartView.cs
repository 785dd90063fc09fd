/*
 * Draws a horizontal bar chart from a BarChartModel using plain Xamarin.Forms layouts. The
 * constructor only works out sizes from the requested view height and width, and nothing is drawn
 * until LoadUI runs. LoadUI scales every series value into a height, adds the row of grids, then
 * fills the bar slots in series order. Each bar stack and its day label carry the column's
 * TodayEarnings as BindingContext, and taps on them are passed on through OnColoumnClickHandler
 * and OnLabelClickHandler with the tapped view as sender. Exceptions are caught inside each step
 * and either reported through Common.Instance.SendExceptionMail or dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using Xamarin.Forms;

namespace DranoZo.Controls
{
    /// <summary>
    /// Lays out 15 grids in a horizontal stack. Even positions are narrow spacers and odd positions
    /// hold bars, so at most 7 data columns are shown, matching BarCount.
    /// </summary>
    public class BarChartView : StackLayout
    {
        /// <summary>
        /// Module tag passed to Common.Instance.SendExceptionMail so that reported exceptions can
        /// be traced to this control.
        /// </summary>
        const string _strModuleName = "BarChartView";

        /// <summary>
        /// Drawable height: the requested view height minus a top and bottom margin of
        /// ParentViewPadding each. It is used as every grid's HeightRequest and as the base for bar
        /// scaling.
        /// </summary>
        double actulBarHeight;

        /// <summary>
        /// Set as ClassId only on grids that hold a drawn bar, which tells them apart from spacers
        /// and N/A slots, since those get no ClassId.
        /// </summary>
        public const string ClassId_ColoumnGrid = "ColoumnGrid";
        /// <summary>
        /// Set as ClassId on every bar stack built for a column.
        /// </summary>
        public const string ClassId_StackGrid = "StackGrid";

        public BarChartModel DataModel { get; set; }

        int BarCount;
        int totallBarCount;
        /// <summary>
        /// Base slot width in whole units, truncated from ViewWidth / totallBarCount. Spacers and
        /// bar slots are both sized around it.
        /// </summary>
        int barWidth;

        TodayEarnings _selectedEarnings { get; set; }

        /// <summary>
        /// Raised when a bar is tapped. The sender is the tapped bar stack, whose BindingContext is
        /// that column's ColoumnBindingData.
        /// </summary>
        public EventHandler OnColoumnClickHandler;
        /// <summary>
        /// Raised when a day label is tapped, with the label as sender and the column's
        /// ColoumnBindingData as its BindingContext.
        /// </summary>
        public EventHandler OnLabelClickHandler;
        public bool IsGradientColoumn { get; set; }
        private double ViewHeight { get; set; }
        private double ViewWidth { get; set; }
        private int ParentViewPadding { get; set; }
        public BarChartView() : base()
        {

        }
        /// <summary>
        /// Only stores sizes and data; LoadUI must be called afterwards to build the chart. Any
        /// exception here is swallowed, and fields set before the failure are kept.
        /// </summary>
        public BarChartView(double barViewHeight, double barViewWidth, BarChartModel data ,TodayEarnings SelectedEarnings = null)
        {
            try
            {
                BarCount = 7;
                totallBarCount = 15;
                ViewHeight = barViewHeight;
                ViewWidth = barViewWidth;

                // Example: a width of 300 gives barWidth = 20. A height of 200 then gives
                // ParentViewPadding = 10 and actulBarHeight = 200 - 20 = 180.
                barWidth = (int)(ViewWidth / totallBarCount);

                ParentViewPadding = barWidth / 2;
                actulBarHeight = ViewHeight - (ParentViewPadding * 2);
                DataModel = data;

                Orientation = StackOrientation.Horizontal;
                Spacing = 0;
                Padding = 0;

                // The top and bottom margins equal the padding subtracted from the height above,
                // so the grids plus the margins fill the requested height.
                Margin = new Thickness(0, ParentViewPadding, 0, ParentViewPadding);

                _selectedEarnings = SelectedEarnings;



            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds the chart from DataModel, and the order of steps is required. Bar heights are
        /// read while bars are created, and bars are placed into grids that must already be
        /// children. Children are not cleared first, so a second call appends another 15 grids.
        /// </summary>
        public void LoadUI()
        {
            try
            {
                UpdateModelData();

                AddChildGridLayout();

                AddGridBarColumn();
            }
            catch (Exception ex)
            {


            }
        }
        /// <summary>
        /// Writes each series item's ColoumnHeightPercentage as a height scaled so that the largest
        /// value reaches 90% of actulBarHeight. It does nothing when DataModel is null or has no
        /// series.
        /// </summary>
        private void UpdateModelData()
        {
            try
            {
                if (DataModel != null)
                {
                    if (DataModel.ColumnSeries?.Count > 0)
                    {

                        List<double> ColValueList = DataModel.ColumnSeries.Select(x => x.Value).ToList();
                        double valueMax = ColValueList.Max();

                        // Example: with actulBarHeight 180 this is 162. A value of 65 against a
                        // maximum of 130 becomes 50 percent, so its height is 0.5 * 162 = 81.
                        int MaximumColumnHeight = (int)((actulBarHeight) * (0.9));

                        foreach (var item in DataModel.ColumnSeries)
                        {
                            double value = (item.Value / valueMax) * 100;
                            item.ColoumnHeightPercentage = (value / 100) * (MaximumColumnHeight);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Adds totallBarCount grids. Each spans the full drawable height and gets the two-row
        /// layout from GetColoumn_GridView.
        /// </summary>
        private void AddChildGridLayout()
        {
            try
            {

                for (int i = 0; i < totallBarCount; i++)
                {
                    Grid BarGrid = GetColoumn_GridView();
                    BarGrid.Margin = new Thickness(0);
                    BarGrid.Padding = new Thickness(0);
                    BarGrid.RowSpacing = 0;

                    BarGrid.VerticalOptions = LayoutOptions.EndAndExpand;
                    BarGrid.HeightRequest = actulBarHeight ;

                    // Even indexes are spacers, 6 narrower than barWidth, and odd indexes are bar
                    // slots, 6 wider. With 8 spacers and 7 slots the row totals 15 * barWidth - 6,
                    // for example 294 for a barWidth of 20.
                    if (i % 2 == 0)
                    {
                        BarGrid.WidthRequest = barWidth - 6;
                    }
                    else
                    {
                        BarGrid.WidthRequest = barWidth + 6;
                    }

                    Children.Add(BarGrid);

                    
                }

                

            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Walks the children in order and hands the odd-positioned grids the series items one by
        /// one: a bar or N/A label goes in row 0 and a day label in row 1. It stops at the first
        /// bar slot after the data runs out, and items past the seventh have no slot and are not
        /// shown. A null ColumnSeries throws at Count, and the catch reports it.
        /// </summary>
        private void AddGridBarColumn()
        {
            try
            {
                int barGridPos = 0;
                int DataCoulumnPos = 0;

                if (DataModel != null)
                {
                    int DataModelCount = DataModel.ColumnSeries.Count;
                
                    foreach (Xamarin.Forms.View item in this.Children)
                    {
                        // Even positions are spacers and stay empty.
                        if (barGridPos % 2 != 0)
                        {
                            if (DataCoulumnPos < DataModelCount)
                            {

                            BarColoumnSeries dataItem = DataModel.ColumnSeries[DataCoulumnPos];

                            if (item is Grid BarGrid)
                            {
                                SetColoumnView(dataItem, barWidth, BarGrid);

                                Label dayLabel = GetColoumn_XaxisLabelView(dataItem, barWidth);
                                    BarGrid.Children.Add(dayLabel, 0, 1);

                                
                            }

                            DataCoulumnPos++;

                            }
                            else
                            {
                                break;
                            }


                        }

                        barGridPos++;
                    }


                 }

            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Builds seven blue sample columns with fixed values. Their heights stay at 0 until
        /// UpdateModelData scales them.
        /// </summary>
        private BarChartModel MockData()
        {
            BarChartModel data = new BarChartModel();

            try
            {
                int[] ActualValue = new int[] { 130,120,
                    110,5,110,120,130};

                data.ColumnSeries = new List<BarColoumnSeries>();

                for (var i = 0; i < 7; i++)
                {
                    BarColoumnSeries BarItems = new BarColoumnSeries
                    {
                        BarColor = Color.Blue,
                        ColoumnHeightPercentage = 0, Value = ActualValue[i]
                    };

                    data.ColumnSeries.Add(BarItems);
                }
            }
            catch (Exception ex)
            {


            }

            return data;
        }

        /// <summary>
        /// Chooses what goes in row 0 of a bar slot from the scaled height. A value above 0 or
        /// below -1.0 gets a bar stack and marks the grid with ClassId_ColoumnGrid. Anything from
        /// -1.0 to 0, including a zero value or NaN, gets the N/A label and leaves ClassId unset.
        /// </summary>
        private void SetColoumnView(BarColoumnSeries dataItem, int barWidth, Grid BarGrid)
        {
            try
            {
                if (dataItem.ColoumnHeightPercentage < -1.0 && dataItem.ColoumnHeightPercentage < 0)
                {

                    BarGrid.ClassId = ClassId_ColoumnGrid;

                    StackLayout barColData = GetColoumn_StackBarView(dataItem, barWidth);

                    BarGrid.Children.Add(barColData, 0, 0);
                }
                else if (dataItem.ColoumnHeightPercentage > 0)
                {
                    BarGrid.ClassId = ClassId_ColoumnGrid;

                    StackLayout barColData = GetColoumn_StackBarView(dataItem, barWidth);

                    BarGrid.Children.Add(barColData, 0, 0);
                }
                else
                {
                    Label naLable = GetColoumn_NALabelView(dataItem, barWidth);

                    BarGrid.Children.Add(naLable, 0, 0);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Creates a slot grid with two star rows in a 9.2 : 0.8 ratio, so about 92% of the height
        /// holds the bar and 8% holds the day label.
        /// </summary>
        private Grid GetColoumn_GridView()
        {
            Grid BarGrid = new Grid();

            BarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(9.2 ,GridUnitType.Star) });
            BarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) });

            BarGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            BarGrid.VerticalOptions = LayoutOptions.FillAndExpand;

            BarGrid.RowSpacing = 0;
            BarGrid.Padding = 0;
            BarGrid.Margin = 0;

            return BarGrid;
        }

        /// <summary>
        /// Builds a vertically graded bar from the two gradient colours in application resources,
        /// with the item's BarColor as background. It is sized and wired for taps the same way as
        /// GetColoumn_StackBarView.
        /// </summary>
        private GradientColorStack GetColumn_GradientStackBarView(BarColoumnSeries item, int barWidth)
        {
            GradientColorStack BarCol = new GradientColorStack();

            try
            {
                BarCol.Spacing = 0;
                BarCol.Padding = new Thickness(0);

                BarCol.IsVerticalGradient = true;

                BarCol.StartColor = (Color)(Application.Current.Resources["GradientBarColoumnStartColor"]);
                BarCol.EndColor = (Color)(Application.Current.Resources["GradientBarColoumnEndColor"]);
                BarCol.BackgroundColor = item.BarColor;

                BarCol.HeightRequest = item.ColoumnHeightPercentage;
                BarCol.HorizontalOptions = LayoutOptions.FillAndExpand;
                BarCol.VerticalOptions = LayoutOptions.EndAndExpand;

                BarCol.ClassId = ClassId_StackGrid;
                BarCol.BindingContext = item.ColoumnBindingData;

                TapGestureRecognizer tapAmountBarGesture = new TapGestureRecognizer();
                tapAmountBarGesture.Tapped += AmountBarGesture_Tapped;
                BarCol.GestureRecognizers.Add(tapAmountBarGesture);
            }
            catch (Exception ex)
            {

            }

            return BarCol;
        }

        

        /// <summary>
        /// Builds a solid bar whose HeightRequest is the scaled height and which sits at the bottom
        /// of row 0 through EndAndExpand. A missing resource key throws and is swallowed, so the
        /// stack is returned with only the settings made before the failure.
        /// </summary>
        private StackLayout GetColoumn_StackBarView(BarColoumnSeries item, int barWidth)
        {
            StackLayout BarCol = new StackLayout();

            try
            {
                BarCol.Spacing = 0;
                BarCol.Padding = new Thickness(0);

                // The gradient end colour is used as a flat fill; item.BarColor is not applied
                // here.
                BarCol.BackgroundColor = ((Color)(Application.Current.Resources["GradientBarColoumnEndColor"]));

                BarCol.HeightRequest = item.ColoumnHeightPercentage;
                BarCol.HorizontalOptions = LayoutOptions.FillAndExpand;
                BarCol.VerticalOptions = LayoutOptions.EndAndExpand;

                BarCol.ClassId = ClassId_StackGrid;
                // Tap handlers read this binding context from the sender to know which column was
                // tapped.
                BarCol.BindingContext = item.ColoumnBindingData;

                TapGestureRecognizer tapAmountBarGesture = new TapGestureRecognizer();
                tapAmountBarGesture.Tapped += AmountBarGesture_Tapped;
                BarCol.GestureRecognizers.Add(tapAmountBarGesture);
            }
            catch (Exception ex)
            {

            }

            return BarCol;
        }

        /// <summary>
        /// Builds the row-1 label showing item.BarLabel in white. It carries the column's data as
        /// BindingContext and forwards taps to OnLabelClickHandler.
        /// </summary>
        private Label GetColoumn_XaxisLabelView(BarColoumnSeries item, int barWidth)
        {
            Label dayNameLabel = new Label();
            try
            {


                dayNameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                dayNameLabel.VerticalOptions = LayoutOptions.FillAndExpand;

                dayNameLabel.HorizontalTextAlignment = TextAlignment.Center;
                dayNameLabel.VerticalTextAlignment = TextAlignment.Center;

                dayNameLabel.Margin = new Thickness(0, 1, 0, 0);

                dayNameLabel.Style = (Style)(Application.Current.Resources["SmallStyle_GibsonSemibold"]);
                dayNameLabel.Text = item.BarLabel;
                dayNameLabel.TextColor = Color.White;

                dayNameLabel.BindingContext = item.ColoumnBindingData;

                TapGestureRecognizer tapAmountBarLabelGesture = new TapGestureRecognizer();
                tapAmountBarLabelGesture.Tapped += AmountBarLabelGesture_Tapped;
                dayNameLabel.GestureRecognizers.Add(tapAmountBarLabelGesture);


            }
            catch (Exception ex)
            {

            }


            return dayNameLabel;
        }

        /// <summary>
        /// Builds the placeholder shown in row 0 when a column's height falls in the N/A range. It
        /// has no BindingContext and no tap handler, so tapping it raises nothing.
        /// </summary>
        private Label GetColoumn_NALabelView(BarColoumnSeries item, int barWidth)
        {
            Label dayNameLabel = new Label();
            try
            {
                dayNameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                dayNameLabel.VerticalOptions = LayoutOptions.EndAndExpand;

                dayNameLabel.HorizontalTextAlignment = TextAlignment.Center;
                dayNameLabel.VerticalTextAlignment = TextAlignment.End;

                dayNameLabel.Margin = new Thickness(0, 1, 0, 0);

                dayNameLabel.Style = (Style)(Application.Current.Resources["ExtraSmallLableStyleGB"]);
                dayNameLabel.Text = AppResources.EarningsNA;
                dayNameLabel.TextColor = Color.White;
            }
            catch (Exception ex)
            {

            }


            return dayNameLabel;
        }

        /// <summary>
        /// Forwards a bar tap to OnColoumnClickHandler with the original sender and a fresh, empty
        /// EventArgs. It does nothing when no handler is attached.
        /// </summary>
        void AmountBarGesture_Tapped(object sender, EventArgs e)
        {
            try
            {
               

                if (OnColoumnClickHandler != null)
                {
                    OnColoumnClickHandler(sender, new EventArgs());
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Forwards day-label taps the same way, through OnLabelClickHandler.
        /// </summary>
        void AmountBarLabelGesture_Tapped(object sender, EventArgs e)
        {
            try
            {
                

                if (OnLabelClickHandler != null)
                {
                    OnLabelClickHandler(sender, new EventArgs());
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Adds nothing to the base layout pass. All sizes come from the constructor arguments, not
        /// from the allocated size.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

        }
    }

    /// <summary>
    /// Input to BarChartView. The constructor does not create ColumnSeries, so it stays null until
    /// assigned.
    /// </summary>
    public class BarChartModel
    {
        public List<BarColoumnSeries> ColumnSeries { get; set; }
        public BarChartModel()
        {

        }
    }

    public partial class BarColoumnSeries
    {
        /// <summary>
        /// Raw value. Only its ratio to the series maximum affects the drawn height.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Despite the name, this holds a height in layout units written by UpdateModelData, not a
        /// percentage.
        /// </summary>
        public double ColoumnHeightPercentage { get; set; }
        public string BarLabel { get; set; }
        /// <summary>
        /// Passed through as the BindingContext of the bar and its label so tap handlers can
        /// recover it.
        /// </summary>
        public TodayEarnings ColoumnBindingData { get; set; }
        public Color BarColor { get; set; }
    }
}
