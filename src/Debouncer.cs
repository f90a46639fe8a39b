/*
 * Runs an action once a burst of calls has gone quiet. Each call to Debounce restarts a timer, so
 * the action fires one delay after the last call.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Eltador
{
    public class Debouncer
    {
        private readonly Timer _timer;
        private readonly Action _action;

        public Debouncer(Action action, int delayMilliseconds)
        {
            _timer = new Timer(delayMilliseconds);
            _timer.Elapsed += TimerElapsed;
            _action = action;
        }

        public void Debounce()
        {
            // Stopping before starting resets the countdown. With a 300 ms delay, calls at 0, 100
            // and 200 ms give one action at about 500 ms.
            _timer.Stop();
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public void SetInterval(double interval)
        {
            _timer.Interval = interval;
        }

        protected void FireEvent()
        {
            // The timer auto-resets, so stopping it here keeps the action from repeating until the
            // next Debounce.
            _timer.Stop();
            _action.Invoke();
        }

        /// <summary>
        /// Raised on a thread-pool thread, so the action runs there too.
        /// </summary>
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            this.FireEvent();
        }
    }
}
