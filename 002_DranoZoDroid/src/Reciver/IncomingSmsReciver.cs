/*
 * Reads one-time codes from SMS messages delivered by the Google Play services SMS Retriever. On a
 * successful retrieval it checks the text against known phrases, takes the first run of digits as
 * the code, stores it in App.OTP and sends it through MessagingCenter under "AndroidOTP" for
 * shared code to use. Timeouts, other statuses and any exception are ignored.
 */
using System;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Gms.Auth.Api.Phone;
using Android.Gms.Common.Apis;
using Android.OS;
using DranoZo.ServiceMessages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DranoZo.Droid.Reciver
{
    [IntentFilter(new[] { "com.google.android.gms.auth.api.phone.SMS_RETRIEVED" })]
[BroadcastReceiver(Enabled = true)]
public class IncomingSmsReciver : BroadcastReceiver
    {
        // Lower-case phrases; a message qualifies if its lower-cased text contains any one of
        // them.
        private static readonly string[] OtpMessageBodyKeywordSet = {
            "your mobile number change verification code is",
            "your password reset activation code is",
            "thank you for registering on dranozo, your activation code is"
        };

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                if (intent.Action != SmsRetriever.SmsRetrievedAction) return;
                var extras = intent.Extras;
                if (extras == null) return;
                // The status says whether a message arrived or the retriever timed out.
                var status = (Statuses)extras.Get(SmsRetriever.ExtraStatus);
                switch (status.StatusCode)
                {
                    case CommonStatusCodes.Success:
                        // Get SMS message contents
                        var message = (string)extras.Get(SmsRetriever.ExtraSmsMessage);
                        var Isdranozo = IsDranozoMessage(message);
                        if (Isdranozo)
                        {
                            // Example: "Your password reset activation code is 4821" yields
                            // "4821"; any digits earlier in the text would be taken instead.
                            App.OTP = ExtractNumber(message);
                            var messageToShowPopup = new IntentMessage(); 
                            messageToShowPopup.Result = App.OTP;
                            MessagingCenter.Send(messageToShowPopup, "AndroidOTP");
                        }
                        break;

                    case CommonStatusCodes.Timeout:
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        private static string ExtractNumber(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            // Only the first run of digits is kept; with no digits, Value is an empty string.
            var regexResult = Regex.Match(text, @"\d+").Value;
            return regexResult;
        }
        private bool IsDranozoMessage(string message)
        {
            var isMessageForDranoZo = false;
            foreach (var keyword in OtpMessageBodyKeywordSet)
            {
                // A null message throws here and is swallowed by OnReceive. The loop keeps going
                // after a match but the result stays true.
                if (message.ToLower().Contains(keyword))
                {
                    isMessageForDranoZo = true;
                }
            }
            return isMessageForDranoZo;
        }
    }
}
