/*
 * Base for parsers bound to one source. It subscribes to the source's Received event, restarts a
 * stopwatch on each chunk and passes the bytes to AddData. A timer ticking once per timeout period
 * compares the time since the last chunk with that period. Timeout is raised only when the
 * timed-out state flips. Dispose stops the timer and detaches from the source.
 */
using System;
using WELNEVEL.SystemEx;
using System.Diagnostics;
using System.Net.Sockets;
using System.Collections.Concurrent;
using WELNEVEL.SystemEx.Extension.ArrayExtensions;
using WELNEVEL.SystemEx.Extension;
using System.Timers;

namespace GnssTool.NMEA
{
    /// <summary>
    /// Abstract parser class
    /// </summary>
    public abstract class Parser : Disposable
    {
        #region Constants
        public const int MIN_TIMEOUT_INTERVAL = 1;
        public const int MILLISECONDS_MULTIPLICATOR = 1000;
        #endregion

        #region Fields
        private NmeaEventHandler<byte[]> _receivedHandler;
        private Timer _timeoutTimer = new Timer();
        /// <summary>
        /// The timeout period in milliseconds; the public TimeoutInterval exposes it in whole
        /// seconds.
        /// </summary>
        private long _timeoutPeriod = 2000L;
        private Stopwatch _watch = new Stopwatch();
        #endregion

        #region Events
        public event NmeaEventHandler<bool> Timeout;
        #endregion

        #region Properties
        public SourceHandler Source { get; private set; }
        public bool IsTimeout { get; private set; }
        /// <summary>
        /// Get or Set TimeoutPeriod in seconds (default value: 2)
        /// </summary>
        public long TimeoutInterval
        {
            get
            {
                // Integer division, but the setter only ever stores whole-second multiples, so the
                // seconds value read back is exact.
                return _timeoutPeriod / MILLISECONDS_MULTIPLICATOR;
            }
            set
            {
                // Values below one second, including zero and negatives, become 1000 ms; for
                // example, 5 becomes 5000 ms. The timer's tick interval is updated to match.
                if (value < MIN_TIMEOUT_INTERVAL)
                {
                    _timeoutPeriod = MIN_TIMEOUT_INTERVAL * MILLISECONDS_MULTIPLICATOR;
                }
                else
                {
                    _timeoutPeriod = value * MILLISECONDS_MULTIPLICATOR;
                }
                _timeoutTimer.Interval = _timeoutPeriod;
            }
        }
        #endregion

        #region Constructors
        public Parser(SourceHandler source)
        {
            Source = source;
            IsTimeout = false;
            _receivedHandler = new NmeaEventHandler<byte[]>(source_Received);
            source.Received += _receivedHandler;
            _timeoutTimer.Elapsed += new ElapsedEventHandler(_timeoutTimer_Elapsed);
            _timeoutTimer.Interval = _timeoutPeriod;
            _timeoutTimer.Enabled = true;
            _watch.Start();
        }
        #endregion

        #region Methods
        protected abstract void AddData(byte[] data);
        #endregion

        #region EventHandler
        void _timeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread. For example, with a 2000
            // ms period and the last chunk 2300 ms ago, this passes true.
            OnTimeoutError(_watch.ElapsedMilliseconds > _timeoutPeriod);
        }

        private void source_Received(SourceHandler sender, byte[] e)
        {
            // The stopwatch is restarted before AddData, so time spent parsing is not counted as
            // silence on the source.
            _watch.Restart();
            AddData(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _watch.Stop();
                _timeoutTimer.Dispose();
                // Clearing the event drops all subscribers, so none of them receive a Timeout
                // after disposal.
                Timeout = null;
                if (Source != null)
                {
                    Source.Received -= _receivedHandler;
                }
            }
        }
        #endregion

        #region Protected methods
        protected void OnTimeoutError(bool flag)
        {
            // Repeated ticks in the same state stay silent, so subscribers see one true when data
            // stops and one false when it resumes.
            if (IsTimeout != flag)
            {
                IsTimeout = flag;
                if (Timeout != null)
                {
                    Timeout(Source, flag);
                }
            }
        }
        #endregion
    }
}
