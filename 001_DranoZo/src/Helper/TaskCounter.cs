/*
 * Runs a once-per-second countdown on a pool thread. It publishes the time left until tmEnd as an
 * IntentMessage on "StartCountDown" through MessagingCenter on the main thread. Only cancelling
 * the token stops it; after tmEnd, Result simply goes negative.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DranoZo.ServiceMessages;
using Xamarin.Forms;

namespace DranoZo.Helper
{
    public class TaskCounter
    {
        public async Task RunCounter(CancellationToken token, TimeSpan delayTime, DateTime tmEnd)
        {
           
                await Task.Run(async () =>
                {
                    for (long i = 0; i < long.MaxValue; i++) 
                    {
                        token.ThrowIfCancellationRequested();

                        await Task.Delay(TimeSpan.FromSeconds(1), token);
                        var message = new IntentMessage();
                        message.Result =tmEnd - DateTime.Now;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                        MessagingCenter.Send(message, "StartCountDown");
                        });

                    }
                }, token);
        }

        /// <summary>
        /// Formats hours, minutes and seconds only, dropping days; any exception yields an empty
        /// string.
        /// </summary>
        private String RemaningTime(DateTime end)
        {
            try
            {
              TimeSpan remaining = end - DateTime.Now;
              return remaining.ToString(@"hh\:mm\:ss");
            }
            catch(Exception)
            { }
            return String.Empty;
        }
    }
}
