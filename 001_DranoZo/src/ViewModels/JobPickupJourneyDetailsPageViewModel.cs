/*
 * Holds display strings for the pickup journey details screen: distance, duration, ETA, a
 * fetching-distance label and a countdown. Each property stores its value through SetProperty, and
 * the class has no methods or constructor of its own. Because of that, callers set each value
 * directly.
 */
using Acr.UserDialogs;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.MVVM;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.Validation;
using Xamarin.Forms;
using Plugin.Media.Abstractions;
using System.ComponentModel.DataAnnotations;
using DranoZo.Attributes;

namespace DranoZo.ViewModels
{
    public class JobPickupJourneyDetailsPageViewModel : ValidatableBase
    {
        

        private const string _strModuleName = "JobPickupJourneyDetailsPageViewModel";


        private string distance;
        public string Distance
        {
            get
            {
                return this.distance;
            }
            set
            {
                SetProperty(ref distance, value);
            }
        }

        private string duration;
        public string Duration
        {
            get
            {
                return this.duration;
            }
            set
            {
                SetProperty(ref duration, value);
            }
        }

	    private string eta;
		public string ETA
		{
			get
			{
				return this.eta;
			}
			set
			{
				SetProperty(ref eta, value);
			}
		}

        private string feachingDistanceLabel;
        public string FeachingDistanceLabel
        {
            get
            {
                return feachingDistanceLabel;
            }
            set
            {
                SetProperty(ref feachingDistanceLabel, value);
            }
        }
        /// <summary>
        /// Starts at "00:00", so the countdown shows a zero time before its first update.
        /// </summary>
        private string countDownTimeValue = "00:00";
        public string CountDownTimeValue
        {
            get
            {
                return countDownTimeValue;
            }
            set
            {
                SetProperty(ref countDownTimeValue, value);
            }
        }
    }
}
