/*
 * Image used as a tappable button. A tap shrinks it to 0.8 scale over 50 ms, waits 100 ms, and
 * grows it back over 50 ms. Only then does it execute Command with CommandParameter and raise
 * ItemTapped, roughly 200 ms after the tap.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DranoZo.Controls
{
    public class FloatingButton : Image
    {
        public FloatingButton()
        {
            Initialize();
        }

        public static readonly BindableProperty CommandProperty =
                BindableProperty.Create("Command", typeof(ICommand), typeof(FloatingButton), null);

        public static readonly BindableProperty CommandParameterProperty =
                BindableProperty.Create("CommandParameter", typeof(Object), typeof(FloatingButton), null);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public Object CommandParameter
        {
            get { return (GetValue(CommandParameterProperty)); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// Starts with an empty delegate, so raising the event works even with no subscribers.
        /// </summary>
        public event EventHandler ItemTapped = delegate { };

        /// <summary>
        /// The expression body builds a new Command each time this is read; Initialize reads it
        /// once.
        /// </summary>
        ICommand TransitionCommand => new Command(async () =>
        {
            // Anchors just off the exact centre, so scaling happens around that point.
            this.AnchorX = 0.48;
            this.AnchorY = 0.48;
            await this.ScaleTo(0.8, 50, Easing.Linear);
            await Task.Delay(100);
            await this.ScaleTo(1, 50, Easing.Linear);

            Command?.Execute(CommandParameter);
            ItemTapped(this, EventArgs.Empty);
        }
        );

        /// <summary>
        /// Being public, this can be called again, which adds a second recognizer and makes one tap
        /// run the animation and the command twice.
        /// </summary>
        public void Initialize()
        {
            this.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = TransitionCommand
            });
        }
    }
}
