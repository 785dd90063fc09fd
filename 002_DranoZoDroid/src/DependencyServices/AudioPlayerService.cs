/*
 * Plays an audio file from the app's packaged assets through one reused MediaPlayer and calls
 * OnFinishedPlaying when a track ends. Play stops any current track, opens the asset, then resets,
 * loads and prepares the player asynchronously. The Prepared handler starts playback and attaches
 * the completion handler. If the asset cannot be opened, nothing plays and the previous track
 * stays stopped.
 */
using System;
using Android.Media;
using Plugin.CurrentActivity;
using DranoZo.DependencyServices;
using Xamarin.Forms;

namespace DranoZo.Droid.DependencyServices
{
    public class AudioPlayerService : IAudioPlayerService
    {
        MediaPlayer _mediaPlayer;
        public Action OnFinishedPlaying { get; set; }

        public void Play(string pathToAudioFile)
        {
            if (_mediaPlayer != null)
            {
                // Detaching here and attaching again in Prepared keeps one subscription, so
                // OnFinishedPlaying fires once per track.
                _mediaPlayer.Completion -= MediaPlayer_Completion;
                _mediaPlayer.Stop();
            }
            var fileName = pathToAudioFile;
            Android.Content.Res.AssetFileDescriptor fd = null;
            try
            {
                // A failed open is swallowed and leaves fd null, so Play does nothing more.
                fd = Android.App.Application.Context.Assets.OpenFd(fileName);
            }
            catch (Exception)
            {
            }
            if (fd != null)
            {
                if (_mediaPlayer == null)
                {
                    _mediaPlayer = new MediaPlayer();
                    // The player is reused, so this handler is attached only when it is first
                    // created.
                    _mediaPlayer.Prepared += (sender, args) =>
                    {
                        _mediaPlayer.Start();
                        _mediaPlayer.Completion += MediaPlayer_Completion;
                    };
                
                }
                // Reset returns the reused player to idle so SetDataSource can be called again.
                _mediaPlayer.Reset();
                
                _mediaPlayer.SetVolume(100f, 100f);
                _mediaPlayer.SetDataSource(fd.FileDescriptor, fd.StartOffset, fd.Length);
                _mediaPlayer.PrepareAsync();
            }
        }
        void MediaPlayer_Completion(object sender, EventArgs e)
        {
            OnFinishedPlaying?.Invoke();
        }
    }
}
