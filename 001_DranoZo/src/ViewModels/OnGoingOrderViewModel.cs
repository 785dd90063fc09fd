using System;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;

namespace DranoZo.ViewModels
{
    /// <summary>
    /// Class OnGoingOrderViewModel.
    /// </summary>
    public class OnGoingOrderViewModel
    {

        readonly string _strModuleName = "OnGoingOrderViewModel";

        /// <summary>
        /// Gets or sets the identifier of the order.
        /// </summary>
        /// <value>The identifier of the order.</value>
        public int OrderId { get; set; }
        public int JobId { get; set; }
        public int DriverId { get; set; }



        string duration;


        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        /// <value>The latitude.</value>
        public string Latitude { get; set; }
        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        /// <value>The longitude.</value>
        public string Longitude { get; set; }

        /// <summary>
        /// Gets or sets the distance.
        /// </summary>
        /// <value>The distance.</value>
        public string Distance { get; set; }

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>The duration.</value>
        public string Duration
        {
            get
            {
                return duration;
            }
            set
            {
                // Null or empty input is ignored, so the previous duration and ETA are kept.
                if (!string.IsNullOrEmpty(value))
                {
                    this.duration = value;
                    this.ETA = GetETAFromDuration(value);
                }
            }
        }

        /// <summary>
        /// Gets the eta.
        /// </summary>
        /// <value>The eta.</value>
        public string ETA { get; private set; }
        public bool IsOrderCancel { get; set; }


        public bool IsJobCancel { get; set; }

       


        /// <summary>
        /// Turns text like "1 hours 20 mins" into a clock time that many minutes from now, e.g.
        /// 1*60+20 = 80 minutes ahead; returns "" on empty input or any failure.
        /// </summary>
        private string GetETAFromDuration(string duration)
        {
            double totalMin = 0;
            string strTime = "";
            try
            {
                if (!string.IsNullOrEmpty(duration))
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName
                                    , "GetETAFromDuration"
                                    , "duration : " + duration
                                    , "");
                    // Spaces are removed first so "1 hours 20 mins" becomes "1@20@" after the unit
                    // words are replaced.
                    duration = duration.Replace(" ", "");

                    bool isHours = false;
                    if (duration.Contains("hour"))
                    {
                        isHours = true;
                        duration = duration.Replace("hours", "@").Replace("hour", "@");
                    }
                    if (duration.Contains("min"))
                    {
                        duration = duration.Replace("mins", "@").Replace("min", "@");
                    }

                    string[] arrString = duration.Split(new char[] { '@' });
                    // Three or more parts mean hours and minutes; two parts mean a single number,
                    // which is added as hours or minutes according to its unit.
                    if (arrString.Length > 2)
                    {
                        if (!string.IsNullOrEmpty(arrString[0]))
                        {
                            totalMin = Common.Instance.ConvertStringToInt(arrString[0]) * 60;
                        }
                        if (!string.IsNullOrEmpty(arrString[1]))
                        {
                            totalMin = totalMin + Common.Instance.ConvertStringToInt(arrString[1]);
                        }

                    }
                    else if (arrString.Length > 1)
                    {

                        totalMin = totalMin + Common.Instance.ConvertStringToInt(arrString[0]) * (isHours ? 60 : 1);
                    }

                    // With no unit word found, totalMin stays 0 and the ETA is the current time.
                    strTime = ToShortTimeString(DateTime.Now.AddMinutes(totalMin));
                }
            }
            catch (Exception ex)
            {
                Common.Instance.WriteOutputLog($"{ex.Message}");
            }

            return strTime;
        }

        /// <summary>
        /// Formats the time as a short time string.
        /// </summary>
        /// <returns>The short time string.</returns>
        /// <param name="time">Time.</param>
        public string ToShortTimeString(DateTime time)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName
                                    , "ToShortTimeString"
                                    , "Time : " + time.ToString()
                                    , "");
            // Uses the 12-hour "hh" form with the suffix added by hand, e.g. 14:05 becomes "02:05
            // PM".
            string shortTime = time.ToString("hh:mm");
            return string.Format("{0} {1}", shortTime, time.Hour >= 12 ? "PM" : "AM");
        }
    }
}
