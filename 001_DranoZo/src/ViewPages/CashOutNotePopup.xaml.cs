/*
 * Shows a cash-out confirmation popup: the constructor fills the title and first paragraph from
 * localized app resources, then reports the screen to the app's event tracker. Tapping close pops
 * a popup only when one on the stack has a ClassId equal to the module name.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CashOutNotePopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Constant Declarations
        
        /// <summary>
        /// The module name
        /// </summary>
        private const string _strModuleName = "CashOutNotePopup";
        
        #endregion Constant Declarations
        
        #region Constructor

        /// <summary>
        /// Public Default Constructor
        /// </summary>
        public CashOutNotePopup()
        {
            InitializeComponent();

            this.popUpTitle.Text = Resx.AppResources.CashOutSentTitle;
            this.popUpInfoPara1.Text = Resx.AppResources.CashOutSentInfo;

            // Runs after the title is set, so the tracked screen name is the localized title text.
            App.eventTracker.SendScreenName(this.popUpTitle.Text, _strModuleName);
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// Tapped Event of CloseButton
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void imgClose_Tapped(object sender, System.EventArgs e)
        {
            // If PopupStack is null, the lifted comparison yields false and the tap does nothing.
            if (PopupNavigation.Instance.PopupStack?.Count > 0)
            {                
                if (PopupNavigation.Instance.PopupStack.Any(p => p.ClassId == _strModuleName))
                {
                    // The true argument animates the removal.
                    await PopupNavigation.Instance.PopAsync(true);
                }
            }
        }
        
        #endregion Events
    }
}
