/*
 * Supplies the pickup screen's confirm-button text, its order list, and strings for distance,
 * duration, ETA and a fetching label. SetData must be called to fill the button text and the order
 * list, and both stay null until then. Distance, Duration, ETA and FeachingDistanceLabel store
 * values through SetProperty, while OrderItems and BtnConfirmText assign directly to their backing
 * members.
 */
using Acr.UserDialogs;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.MVVM;
using DranoZo.Resx;
using DranoZo.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using DranoZo.View;
using DranoZo.ViewPages;
using Rg.Plugins.Popup.Extensions;
using DranoZo.Validation;
using DranoZo.Attributes;
using System.ComponentModel.DataAnnotations;

namespace DranoZo.ViewModels
{
    public class JobPickUpPageViewModel : ValidatableBase
    {
        private const string _strModuleName = "JobPickUpPageViewModel";

        private ObservableCollection<order> orderItems;
        /// <summary>
        /// Sets the button text from AppResources, then replaces OrderItems with a new collection
        /// of two fixed entries. The entries are titled "Order - 1" and "Order - 2" and carry the
        /// same package text.
        /// </summary>
        public void SetData()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "SetData", "SetData loading");
            BtnConfirmText = AppResources.JobButtonConfirmPickUp;
            List<order> orders = new List<order>();
            order order1 = new order();
            order1.OrderTitle = "Order - 1";
            order1.NoOfPackage = "No. of Packages-x";

            orders.Add(order1);

            order order2 = new order();
            order2.OrderTitle = "Order - 2";
            order2.NoOfPackage = "No. of Packages-x";

            orders.Add(order2);
            OrderItems = new ObservableCollection<order>(orders);
        }
        public ObservableCollection<order> OrderItems
        {
            get
            {
                return orderItems;
            }
            set
            {
                // Skips the assignment when the same collection is passed again, and makes no
                // SetProperty call.
                if (value != orderItems)
                    orderItems = value;
            }
        }

        /// <summary>
        /// Private auto-property used as the backing storage for BtnConfirmText.
        /// </summary>
        private string btnConfirmText
        {
            get; set;
        }
        public string BtnConfirmText
        {
            get
            {
                return btnConfirmText;
            }
            set
            {
                if (value != btnConfirmText)
                    btnConfirmText = value;
            }
        }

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
        /// Nested row type for OrderItems, made of two settable strings.
        /// </summary>
        public class order
        {
            public string OrderTitle { get; set; }
            public string NoOfPackage { get; set; }
        }
    }
}
