/*
 * Shows the frequently asked questions read from the local database. Each time the page appears it
 * shows a loading dialog, fetches all entries, clears the layout and rebuilds it. Each entry
 * becomes a question label, an answer label and a thin gray divider. The constructor logs, sets
 * the localized title and reports the screen to the event tracker. The Android back button is
 * swallowed so the page cannot be left that way.
 */
#region Using Directives

using Newtonsoft.Json;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion Using Directives

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionsAndAnswers : ContentPage
    {
        /// <summary>
        /// Passed as the first argument of every log call and exception report from this page.
        /// </summary>
        private string _strModuleName = "QuestionsAndAnswers";

        /// <summary>
        /// Holds the entries from the latest fetch; replaced on every appearance.
        /// </summary>
        private List<Faq> ListData
        {
            get;
            set;
        }

        #region Contructor

        public QuestionsAndAnswers()
        {
            Common.Instance.WriteDriverActionLog(this._strModuleName, "QuestionsAndAnswers", "QuestionsAndAnswers Contructor loading", "", false);
            InitializeComponent();

            // Set before SendScreenName so the tracked screen name is the localized title.
            Title = AppResources.MenuFQA;

            App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
        }

        #endregion Contructor

        #region Methods

        protected override async void OnAppearing()
        {
            try
            {
                Common.Instance.WriteDriverActionLog(this._strModuleName, "OnAppearing", "OnAppearing event called", "", false);
                
                base.OnAppearing();
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                ListData = await App.Database.Faq.GetDataAsync();

                // Clearing first stops entries from piling up again each time the page reappears.
                EntriesStackLayout.Children.Clear();
                LoadUI(ListData);
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                // Hidden here too so a failed fetch or build does not leave the loading dialog
                // open.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(this._strModuleName, ex);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        // For Android
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the hardware back button does nothing
            // here.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void LoadUI(List<Faq> list)
        {
            // The list is serialized before the null check, so a null list is logged as "null".
            Common.Instance.WriteDriverActionLog(this._strModuleName, "LoadUI", "Load FAQ list : " + JsonConvert.SerializeObject(list), "", false);

            // A null list leaves the just-cleared layout empty.
            if (list != null)
            {
                foreach (var item in list)
                {
                    EntriesStackLayout.Children.Add(new Label()
                    {
                        Text = item.Question,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        TextColor = Color.Black,
                        FontSize = 22,
                        Margin = 5
                    });


                    EntriesStackLayout.Children.Add(new Label()
                    {
                        Text = item.Answer,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        TextColor = Color.Gray,
                        FontSize = 18,
                        Margin = 5
                    });

                    // A 0.5-high gray layout serves as a divider, so each entry adds three
                    // children: four entries give twelve.
                    EntriesStackLayout.Children.Add(new StackLayout()
                    {
                        BackgroundColor = Color.Gray,
                        HeightRequest = 0.5,
                    });

                }
            }
        }

        #endregion Methods
    }
}
