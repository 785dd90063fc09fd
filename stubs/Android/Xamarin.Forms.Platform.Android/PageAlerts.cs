// Stand-in for the dialogs Xamarin.Forms' Android platform shows for Page.DisplayAlert and
// Page.DisplayActionSheet: nothing is drawn; each one is recorded and answered as a person would,
// with the answer a test queued, else the accept button (an action sheet: its first button).
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class PageAlerts
    {
        /// <summary>The message of every alert and the title of every action sheet shown.</summary>
        public static List<string> Shown { get; } = new List<string>();

        /// <summary>Answers for the next alerts: true presses accept, false cancel.</summary>
        public static Queue<bool> Answers { get; } = new Queue<bool>();

        internal static void Listen()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Shown, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(Shown, Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Shown, Page.AlertSignalName, (page, alert) =>
            {
                Shown.Add(alert.Message);
                alert.SetResult(Answers.Count > 0 ? Answers.Dequeue() : true);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Shown, Page.ActionSheetSignalName, (page, sheet) =>
            {
                Shown.Add(sheet.Title);
                sheet.SetResult(sheet.Buttons?.FirstOrDefault() ?? sheet.Cancel);
            });
        }
    }
}
