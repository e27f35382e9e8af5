using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Utilizr.Logging;
using Utilizr.Util;

namespace Garleria.WPF
{
    /// <summary>
    /// Estimates progress from elapsed time against the summed ExpectedMs of all segments.
    /// </summary>
    public class SSProgressEstimator
    {
        private const int TICK_MS = 100;
        /// <summary>
        /// The estimate stops at 95% so it never shows done before the work has finished.
        /// </summary>
        private const double MAX_ESTIMATE = 0.95;

        private readonly List<ProgressEstimatorSegment> _segments = new List<ProgressEstimatorSegment>();
        private readonly Stopwatch _elapsed = new Stopwatch();
        private readonly object _lock = new object();
        private Timer _timer;
        private double _animateFrom;

        public event EventHandler PercentChanged;

        public double Percent { get; private set; }

        public SSProgressEstimator(params ProgressEstimatorSegment[] segments)
        {
            _segments.AddRange(segments);
        }

        public void AddSegments(params ProgressEstimatorSegment[] segments)
        {
            lock (_lock)
                _segments.AddRange(segments);
        }

        public void ClearSegments()
        {
            lock (_lock)
                _segments.Clear();
        }

        public void Start()
        {
            lock (_lock)
            {
                StopTimer();
                SetPercent(0);
                _elapsed.Restart();
                // Ticks every 100 ms after a first 100 ms delay, on a thread-pool thread, so
                // PercentChanged is not raised on the UI thread.
                _timer = new Timer(s => Tick(), null, TICK_MS, TICK_MS);
            }
        }

        public void Finished(bool illBehaved = false, bool error = false)
        {
            lock (_lock)
                StopTimer();
            // Percent stays where it stopped and does not jump to 100%.
            if (illBehaved || error)
                Log.Info(nameof(SSProgressEstimator), $"Estimate stopped at {Percent:P0} (ill behaved: {illBehaved}, error: {error})");
        }

        public void FinishedWithAnimation()
        {
            lock (_lock)
            {
                StopTimer();
                _animateFrom = Percent;
                _elapsed.Restart();
                // Moves from the current value to 1 over 500 ms, updating every 50 ms.
                _timer = new Timer(s => Animate(), null, 0, TICK_MS / 2);
            }
        }

        private void Tick()
        {
            lock (_lock)
            {
                // A tick already queued when StopTimer ran still arrives; this check makes it do
                // nothing.
                if (_timer == null)
                    return;
                long total = _segments.Sum(p => p.ExpectedMs);
                // With no segments, or a zero total, the percent is left as it is.
                if (total <= 0)
                    return;
                // For example, with segments of 2000 and 3000 ms, 2500 ms elapsed gives 0.5, and
                // 5000 ms or more stays at 0.95.
                SetPercent(Math.Min(MAX_ESTIMATE, _elapsed.ElapsedMilliseconds / (double)total));
            }
        }

        private void Animate()
        {
            lock (_lock)
            {
                if (_timer == null)
                    return;
                // For example, starting from 0.6, after 250 ms the step is 0.5 and the percent is
                // 0.8.
                double step = Math.Min(1, _elapsed.ElapsedMilliseconds / 500.0);
                SetPercent(_animateFrom + (1 - _animateFrom) * step);
                if (step >= 1)
                    StopTimer();
            }
        }

        private void SetPercent(double value)
        {
            if (Percent == value)
                return;
            Percent = value;
            // Raised while _lock is held, on whichever thread set the value.
            PercentChanged?.Invoke(this, EventArgs.Empty);
        }

        private void StopTimer()
        {
            _timer?.Dispose();
            _timer = null;
            _elapsed.Stop();
        }
    }
}
