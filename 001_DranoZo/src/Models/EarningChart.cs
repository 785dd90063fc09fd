using OxyPlot;

namespace DranoZo.Models
{
    /// <summary>
    /// The week's bar chart: an OxyPlot model with its columns and axes.
    /// </summary>
    public class EarningChart : PlotModel
    {
    }
}
