/*
 * Captures the app main page's width and height each time a derived page appears, storing them in
 * protected fields for subclasses and setting a public flag that says whether a size was read.
 */
using System;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using System.ComponentModel.DataAnnotations;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseViewPage : ContentPage
    {
        private const string _strModuleName = "BaseViewPage";
        /// <summary>
        /// Holds the main page's size rather than this page's own, and stays zero until a positive
        /// width has been seen.
        /// </summary>
        protected double PageWidth;
        protected double PageHeight;

        /// <summary>
        /// This property will assign True if page Width and Height gets assigned successfully
        /// </summary>
        public bool IspageSizeAssign = false;

        public BaseViewPage()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {

            }


        }

        /// <summary>
        /// Event triggers when this view appears
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // A width of zero or less leaves the earlier size and flag unchanged.
                if (Xamarin.Forms.Application.Current.MainPage.Width > 0)
                {
                    PageWidth = Xamarin.Forms.Application.Current.MainPage.Width;
                    PageHeight = Xamarin.Forms.Application.Current.MainPage.Height;
                    IspageSizeAssign = true;
                }

            }
            catch (Exception ex)
            {
                // A failure, such as no main page being set, clears the flag but keeps any
                // previously stored width and height.
                IspageSizeAssign = false;
            }
        }
    }
    
}
