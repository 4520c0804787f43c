using System;
using System.Windows;
using System.Windows.Threading;

namespace PointMap.Wpf
{
    /// <summary>
    /// Raises Elapsed once after Time has passed since Start. Meanwhile, RemainingTime is refreshed
    /// once a second for binding.
    /// </summary>
    public class Countdown : ObservableObject, IDisposable
    {
        private TimeSpan _countdownTime = TimeSpan.Zero;
        private readonly DispatcherTimer _timer;
        private readonly DispatcherTimer _timerWatcher;
        private TimeSpan _remainingTime;
        private DateTime _startTime;

        /// <summary>
        /// Default contructor
        /// </summary>
        public Countdown()
        {
            _timer = new DispatcherTimer();

            // One-shot: the timer stops on its first tick, so Elapsed fires once per Start.
            _timer.Tick += (s, e) =>
            {
                _timer.Stop();
                _timerWatcher.Stop();
                OnElapsed();
            };

            _timerWatcher = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };

            // RemainingTime is recomputed from the clock rather than decremented, so a late tick
            // does not drift it. For a 60 s countdown started at t, a tick at t + 15 s gives 45 s.
            _timerWatcher.Tick += (s, e) =>
            {
                RemainingTime = (_startTime + _countdownTime) - DateTime.Now;
            };

        }

        /// <summary>
        /// Contructor with predefined timespan
        /// </summary>
        /// <param name="countdownTime"></param>
        public Countdown(TimeSpan countdownTime) : this()
        {
            _countdownTime = countdownTime;
        }

        public event EventHandler Elapsed;

        /// <summary>
        /// Event raised when the countdown is completed
        /// </summary>
        protected virtual void OnElapsed()
        {
            // The sender is this countdown and the event args are null, so handlers must not read
            // e.
            if (Elapsed != null)
                Elapsed(this, null);
        }


        /// <summary>
        /// The remaining time left before completetion
        /// </summary>
        public TimeSpan RemainingTime
        {
            set { _remainingTime = value; RaisePropertyChanged("RemainingTime"); }
            get { return _remainingTime; }
        }


        /// <summary>
        /// Indicates if the countdown is running
        /// </summary>
        public bool IsRunning
        {
            get { return (_timer != null && _timer.IsEnabled); }
        }

        /// <summary>
        /// The time to count down from
        /// </summary>
        public TimeSpan Time
        {
            set
            {
                // The running timer keeps its interval until the next Start. The watcher reads
                // this value on every tick, though, so RemainingTime shifts at once.
                _countdownTime = value;
            }
            get
            {
                return _countdownTime;
            }
        }

        /// <summary>
        /// Stops the countdown
        /// </summary>
        public void Stop()
        {
            _timer.Stop();
            _timerWatcher.Stop();
        }

        /// <summary>
        /// Starts the countdown
        /// </summary>
        public void Start()
        {
            // The start time is taken before the timers start so RemainingTime counts from this
            // call. Calling Start again restarts from the full Time.
            _startTime = DateTime.Now;
            _timer.Interval = _countdownTime;
            _timer.Start();
            _timerWatcher.Start();
        }

        /// <summary>
        /// Resets and starts the countdown
        /// </summary>
        public void Reset()
        {
            Stop();
            Start();
        }

        /// <summary>
        /// This event hides the base one. Handlers added through a Countdown reference land here,
        /// while those added through INotifyPropertyChanged or ObservableObject land on the base
        /// event, which is why RaisePropertyChanged raises both.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        protected virtual void RaisePropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));

            base.RaisePropertyChanged(info);
        }


        /// <summary>
        /// Only stops both timers. Elapsed handlers stay attached, and Start can be called again
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_timer != null)
                _timer.Stop();

            if (_timerWatcher != null)
                _timerWatcher.Stop();
        }
    }
}
