using System;
using Xamarin.Forms;

namespace DranoZo.Helper
{
    /// <summary>
    /// A timer on Device.StartTimer that runs an action every interval (once when repeat is false)
    /// until Stop. With invokeFromStart the action also runs at once on Start.
    /// </summary>
    public class AlaramHelper
    {
        readonly TimeSpan _interval;
        readonly Action _action;
        readonly bool _repeat;
        readonly bool _invokeFromStart;
        // Each Start gets a new generation, so a tick from a timer stopped earlier never runs the
        // action for the one started after it.
        int _generation;

        public bool IsTimerActive { get; private set; }

        public AlaramHelper(TimeSpan interval, Action action) : this(interval, action, true, false) { }

        public AlaramHelper(TimeSpan interval, Action action, bool repeat) : this(interval, action, repeat, false) { }

        public AlaramHelper(TimeSpan interval, Action action, bool repeat, bool invokeFromStart)
        {
            _interval = interval <= TimeSpan.Zero ? TimeSpan.FromSeconds(1) : interval;
            _action = action;
            _repeat = repeat;
            _invokeFromStart = invokeFromStart;
        }

        public void Start()
        {
            if (IsTimerActive)
                return;
            IsTimerActive = true;
            int generation = ++_generation;
            if (_invokeFromStart)
                Run();
            Device.StartTimer(_interval, () =>
            {
                if (!IsTimerActive || generation != _generation)
                    return false;
                if (!_repeat)
                    IsTimerActive = false;
                Run();
                return _repeat && IsTimerActive && generation == _generation;
            });
        }

        public void Stop()
        {
            IsTimerActive = false;
            _generation++;
        }

        void Run()
        {
            try
            {
                _action?.Invoke();
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail("AlaramHelper", ex);
            }
        }
    }
}
