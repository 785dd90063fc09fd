/*
 * Runs an Android background service that, on each start command, replaces any running counter
 * with a new one on a worker thread. The new counter ticks every second until an hour from now. A
 * newer start cancels the previous token. A run whose own token was cancelled, and which is still
 * current, posts a StopCountDown message on the main thread.
 */
namespace DranoZo.Droid.Services
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using DranoZo.Helper;
    using DranoZo.ServiceMessages;
    using Xamarin.Forms;

    [Service]
    public class DeliveryWindowTimerService : Service
    {
        CancellationTokenSource _cts;

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            var cts = new CancellationTokenSource();
            // The new source is stored before the old one is cancelled, so the superseded task's
            // finally block sees it is no longer current and sends nothing.
            var previous = _cts;
            _cts = cts;
            previous?.Cancel();

            Task.Run(() =>
            {
                try
                {
                    var countDown = new TaskCounter();
                    countDown.RunCounter(cts.Token, TimeSpan.FromSeconds(1), DateTime.Now.AddMinutes(60)).Wait();
                }
                catch (OperationCanceledException)
                {
                }
                finally
                {
                    // A run that completes without cancellation sends no message, and neither does
                    // a superseded one.
                    if (cts.IsCancellationRequested && cts == _cts)
                    {
                        var message = new IntentMessage();
                        Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send(message, "StopCountDown"); });
                    }
                }
            }, cts.Token);
            // Sticky asks Android to recreate the service if the system kills it.
            return StartCommandResult.Sticky;
        }


        public override void OnDestroy()
        {
            // We need to shut things down.

            if (_cts != null)
            {
                _cts.Token.ThrowIfCancellationRequested();

                // Cancelling the current source lets its worker's finally block send
                // StopCountDown.
                _cts.Cancel();
            }

            base.OnDestroy();
        }
    }
}
