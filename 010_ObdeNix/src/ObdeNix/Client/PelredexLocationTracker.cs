/*
 * Answers positioning function calls by reporting a stored position, either once or repeatedly,
 * and adjusts as position sources appear or vanish. ProcessFunction starts or stops the single
 * active request held in _currentFunction. The GPSSupported, GPS and ApproximateSupported setters
 * re-check that request whenever a source changes. Two dispatcher timers drive it: _timeoutTimer
 * limits how long a request waits for a usable source, and _timer repeats reports every interval
 * seconds. Every reply is built in SendPositionWithCode or SendNotSupported and passed to the
 * dispatcher's OnFunctionReturn, tagged with the request it answers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Threading;
using ObdeNix.Data;
using ObdeNix.PelredexFunctions;
using ObdeNix.PelredexObjects;

namespace ObdeNix.Client
{
    /// <summary>
    /// Pelredex location tracker.
    /// </summary>
    [Serializable()]
    public class PelredexLocationTracker
    {
        /// <summary>
        /// Receives every reply through OnFunctionReturn; supplied by the constructor.
        /// </summary>
        IDispatcher _dispatcher;

        /// <summary>
        /// The timer.
        /// </summary>
        DispatcherTimer _timer = new DispatcherTimer(DispatcherPriority.Normal);
        /// <summary>
        /// Runs while a request waits for a usable source; if it fires first, the request ends with
        /// a Timeout error.
        /// </summary>
        DispatcherTimer _timeoutTimer = new DispatcherTimer(DispatcherPriority.Normal);

        /// <summary>
        /// Reference point for the timestamp in each periodic report; it is reset whenever periodic
        /// reporting starts.
        /// </summary>
        DateTime _startDate;

        bool _gpsSupported;

        /// <summary>
        /// Whether GPS currently has a fix. It is forced false when GPS support is withdrawn and
        /// can only be set while GPS is supported. It picks report type 2 or 1.
        /// </summary>
        bool _gps;

        bool _approximateSupported;

        /// <summary>
        /// The one active request, or null when idle. SendPositionWithCode and SendNotSupported
        /// read it, so it must be set whenever they are called.
        /// </summary>
        PelredexFunctionPositioning _currentFunction = null;

        public PelredexLocationTracker(IDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            _approximateSupported = true;
            // No request is active yet, so going through the GPSSupported setter only stores the
            // value and touches no timer.
            GPSSupported = true;

            _timer.Tick += _timer_Tick;
            _timeoutTimer.Tick += _timeoutTimer_Tick;
        }

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        /// <value>The latitude.</value>
        public double Latitude { get; set; }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        /// <value>The longitude.</value>
        public double Longitude { get; set; }

        /// <summary>
        /// Gets or sets the altitude.
        /// </summary>
        /// <value>The altitude.</value>
        public short Altitude { get; set; }


        /// <summary>
        /// Gets or sets the horizontal accuracy.
        /// </summary>
        /// <value>The horizontal accuracy.</value>
        public ushort HorizontalAccuracy { get; set; }


        /// <summary>
        /// Gets or sets the vertical accuracy.
        /// </summary>
        /// <value>The vertical accuracy.</value>
        public ushort VerticalAccuracy { get; set; }

        /// <summary>
        /// Gets or sets the direction.
        /// </summary>
        /// <value>The direction.</value>
        public double Direction { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether gps is supported.
        /// </summary>
        /// <value><c>true</c> if gps supported; otherwise, <c>false</c>.</value>
        public bool GPSSupported { 
            get { return _gpsSupported; }
            set { 
                _gpsSupported = value;
                // GPS support was withdrawn, so an active request is resolved by what remains.
                if (_gpsSupported == false)
                {
                    if (_currentFunction != null)
                    {
                        // No source is left at all, so the request is answered NotSupported and
                        // dropped.
                        if (_approximateSupported == false)
                        {
                            _timeoutTimer.Stop();
                            _timer.Stop();
                            SendNotSupported();
                            _currentFunction = null;
                        }
                        else
                        {
                            // A GPS-only request cannot fall back to approximate positions, so it
                            // fails with ModeUnavailable.
                            if (_currentFunction.mode == PelredexPositioningMode.GPS)
                            {
                                _timeoutTimer.Stop();
                                _timer.Stop();
                                SendError(PelredexPositioningErrorCode.ModeUnavailable);
                                _currentFunction = null;
                            }
                            else
                            {
                                // An Approximate or BestAvailable request is still waiting for a
                                // source, and approximate positions can now serve it, so it
                                // reports at once. With interval 0 it is a one-shot; otherwise
                                // periodic reporting starts, e.g. interval 10 gives a report every
                                // 10 s.
                                if (_timeoutTimer.IsEnabled)
                                {
                                    //we are waiting in timeout timer
                                    _timeoutTimer.Stop();
                                    SendLocation();
                                    if (_currentFunction.interval == 0)
                                        _currentFunction = null;
                                    else
                                    {
                                        _startDate = DateTime.Now;
                                        _timer.Interval = TimeSpan.FromSeconds(_currentFunction.interval);
                                        _timer.Start();
                                    }
                                }
                                else
                                {
                                    //we are sending position, no change needed
                                }
                            }
                        }
                    }
                    // Without GPS support there can be no fix.
                    _gps = false;
                }
                else
                {
                    if (_currentFunction != null)
                    {
                        // GPS became available, so a BestAvailable request without a fix now waits
                        // up to timeout seconds for one. Periodic reports pause until the fix or
                        // the timeout settles it.
                        if (_currentFunction.mode == PelredexPositioningMode.BestAvailable && _gps == false)
                        {
                            _timer.Stop();
                            _timeoutTimer.Interval = TimeSpan.FromSeconds(_currentFunction.timeout);
                            _timeoutTimer.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether gps has fix.
        /// </summary>
        /// <value><c>true</c> if gps; otherwise, <c>false</c>.</value>
        public bool GPS { 
            get { return _gps; }
            set { 
                // Fix changes are ignored while GPS is unsupported, so _gps stays false.
                if (_gpsSupported)
                {
                    _gps = value;
                    if (_currentFunction != null)
                    {
                        if (value == true)
                        {
                            // A fix arrived while the request was waiting, so it reports at once,
                            // then finishes or goes periodic as in ProcessFunction.
                            if (_timeoutTimer.IsEnabled)
                            {
                                _timeoutTimer.Stop();
                                SendLocation();
                                if (_currentFunction.interval == 0)
                                    _currentFunction = null;
                                else
                                {
                                    _startDate = DateTime.Now;
                                    _timer.Interval = TimeSpan.FromSeconds(_currentFunction.interval);
                                    _timer.Start();
                                }
                            }
                        }
                        else if (_currentFunction.mode != PelredexPositioningMode.Approximate || _approximateSupported == false)
                        {
                            // The fix was lost for a request that cannot rely on approximate
                            // positions. Periodic reports stop, and the request waits up to
                            // timeout seconds for the fix to return.
                            if (_timer.IsEnabled)
                            {
                                _timer.Stop();
                                _timeoutTimer.Interval = TimeSpan.FromSeconds(_currentFunction.timeout);
                                _timeoutTimer.Start();
                            }
                        }
                       
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether approximate is supported.
        /// </summary>
        /// <value><c>true</c> if approximate supported; otherwise, <c>false</c>.</value>
        public bool ApproximateSupported { 
            get { return _approximateSupported; }
            set { 
                _approximateSupported = value;
                if (_currentFunction != null)
                {
                    if (_approximateSupported == true)
                    {
                        // Approximate positions became available, so a waiting Approximate request
                        // can now be answered.
                        if (_currentFunction.mode == PelredexPositioningMode.Approximate)
                        {
                            if (_timeoutTimer.IsEnabled)
                            {
                                _timeoutTimer.Stop();
                                SendLocation();
                                if (_currentFunction.interval == 0)
                                    _currentFunction = null;
                                else
                                {
                                    _startDate = DateTime.Now;
                                    _timer.Interval = TimeSpan.FromSeconds(_currentFunction.interval);
                                    _timer.Start();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Approximate was withdrawn and GPS is unsupported too, so the request is
                        // answered NotSupported and dropped.
                        if (_gpsSupported == false)
                        {
                            _timeoutTimer.Stop();
                            _timer.Stop();
                            SendNotSupported();
                            _currentFunction = null;
                        }
                        else
                        {
                            // This is an Approximate request with GPS supported but no fix, so
                            // reports pause while it waits for a fix or the timeout.
                            if (_currentFunction.mode == PelredexPositioningMode.Approximate && _gps == false)
                            {
                                _timer.Stop();
                                _timeoutTimer.Interval = TimeSpan.FromSeconds(_currentFunction.timeout);
                                _timeoutTimer.Start();
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Processes the function.
        /// </summary>
        /// <param name="function">Function.</param>
        public void ProcessFunction(PelredexFunctionPositioning function)
        {
            // With no source at all, every function, Init or Stop, is refused.
            if (_approximateSupported == false && _gpsSupported == false)
            {
                // SendNotSupported reports _currentFunction, so the incoming function is set
                // briefly to tag the reply and then cleared.
                _currentFunction = function;
                SendNotSupported();
                _currentFunction = null;
            }
            else
            {
                // Subcodes other than Init and Stop match no case and are ignored.
                switch (function.subcommand)
                {
                    // Init replaces any running request; its timers are stopped so the old request
                    // sends nothing more.
                    case PelredexPositioningSubcode.Init:
                        //overwrite started function
                        if (_currentFunction != null)
                        {
                            _timer.Stop();
                            _timeoutTimer.Stop();
                        }
                        _currentFunction = function;

                        switch (_currentFunction.mode)
                        {
                            case PelredexPositioningMode.GPS:
                                // In GPS mode: error if GPS is unsupported, wait for a fix if
                                // there is none yet, otherwise report now.
                                if (_gpsSupported == false)
                                {
                                    SendError(PelredexPositioningErrorCode.ModeUnavailable);
                                }
                                else if(_gps == false)
                                {
                                    _timeoutTimer.Interval = TimeSpan.FromSeconds(_currentFunction.timeout);
                                    _timeoutTimer.Start();
                                }
                                else
                                {
                                    SendLocation();
                                    // Interval 0 means a single report, after which the tracker is
                                    // idle. A nonzero interval starts _timer at that many seconds.
                                    if (_currentFunction.interval == 0)
                                        _currentFunction = null;
                                    else
                                    {
                                        _startDate = DateTime.Now;
                                        _timer.Interval = TimeSpan.FromSeconds(_currentFunction.interval);
                                        _timer.Start();
                                    }
                                }
                                break;
                            case PelredexPositioningMode.Approximate:
                                // Approximate mode waits only when approximate positions are
                                // unsupported and there is no fix. Otherwise it reports now,
                                // marked as GPS if a fix exists.
                                if (_approximateSupported == false && _gps == false)
                                {
                                    _timeoutTimer.Interval = TimeSpan.FromSeconds(_currentFunction.timeout);
                                    _timeoutTimer.Start();
                                }
                                else
                                {
                                    SendLocation();
                                    if (_currentFunction.interval == 0)
                                        _currentFunction = null;
                                    else
                                    {
                                        _startDate = DateTime.Now;
                                        _timer.Interval = TimeSpan.FromSeconds(_currentFunction.interval);
                                        _timer.Start();
                                    }
                                }
                                break;
                            case PelredexPositioningMode.BestAvailable:
                                // BestAvailable prefers GPS. If GPS is supported but has no fix,
                                // it waits up to timeout seconds; if GPS is unsupported or already
                                // fixed, it reports now. Example: timeout 30 and interval 5 wait
                                // up to 30 s for a fix, then report every 5 s.
                                if (_gpsSupported && _gps == false)
                                {
                                    _timeoutTimer.Interval = TimeSpan.FromSeconds(_currentFunction.timeout);
                                    _timeoutTimer.Start();
                                }
                                else
                                {
                                    SendLocation();
                                    if (_currentFunction.interval == 0)
                                        _currentFunction = null;
                                    else
                                    {
                                        _startDate = DateTime.Now;
                                        _timer.Interval = TimeSpan.FromSeconds(_currentFunction.interval);
                                        _timer.Start();
                                    }
                                }
                                break;
                        }
                        break;
                    // Stop ends the active request without a reply. With nothing to stop, the Stop
                    // function itself is answered NotSupported.
                    case PelredexPositioningSubcode.Stop:
                        if (_currentFunction != null)
                        {
                            _timer.Stop();
                            _timeoutTimer.Stop();
                            _currentFunction = null;
                        }
                        else
                        {
                            //send error
                            _currentFunction = function;
                            SendNotSupported();
                            _currentFunction = null;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Raises the tick event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void _timer_Tick(object sender, EventArgs e)
        {
            // Periodic report; _timer runs only while a request with a nonzero interval is active.
            SendLocation();
        }

        private void _timeoutTimer_Tick(object sender, EventArgs e)
        {
            // No usable source arrived within timeout seconds, so the request fails and the
            // tracker returns to idle.
            _timeoutTimer.Stop();
            SendError(PelredexPositioningErrorCode.Timeout);
            _currentFunction = null;
        }

        private void SendError(PelredexPositioningErrorCode errorCode)
        {
            SendPositionWithCode(errorCode);
        }

        private void SendLocation()
        {
            SendPositionWithCode(PelredexPositioningErrorCode.None);
        }

        /// <summary>
        /// Packs the current position into a 36-byte payload. Byte 0 is the type (2 with a GPS fix,
        /// 1 otherwise) and byte 1 the code. Bytes 2-9 hold latitude and 10-17 longitude as
        /// doubles. Bytes 18-19 hold altitude, 20-21 and 22-23 the horizontal and vertical
        /// accuracy, and 24-27 the timestamp. Bytes 28-35 hold direction as a double.
        /// </summary>
        private void SendPositionWithCode(PelredexPositioningErrorCode code)
        {
            var data = new byte[36];
            var type = (byte)(_gps ? 2 : 1);
            uint timestamp;
            // The timestamp is 0 for one-shot requests and otherwise the milliseconds since
            // _startDate; e.g. a report 5 s after periodic start carries 5000.
            if (_currentFunction.interval == 0)
                timestamp = 0;
            else
                timestamp = (uint)(DateTime.Now - _startDate).TotalMilliseconds;

            data[0] = type;
            data[1] = (byte)code;

            // BitConverter writes the doubles in the platform's byte order, while the integer
            // fields below are written low byte first by hand.
            BitConverter.GetBytes(Latitude).CopyTo(data, 2);
            BitConverter.GetBytes(Longitude).CopyTo(data, 10);
            // Altitude is signed, and casting plus shifting keeps its two's-complement bits, e.g.
            // -1 becomes 0xFF 0xFF.
            data[18] = (byte)Altitude;
            data[19] = (byte)(Altitude >> 8);
            data[20] = (byte)HorizontalAccuracy;
            data[21] = (byte)(HorizontalAccuracy >> 8);
            data[22] = (byte)VerticalAccuracy;
            data[23] = (byte)(VerticalAccuracy >> 8);
            data[24] = (byte)timestamp;
            data[25] = (byte)(timestamp >> 8);
            data[26] = (byte)(timestamp >> 16);
            data[27] = (byte)(timestamp >> 24);
            BitConverter.GetBytes(Direction).CopyTo(data, 28);

            FunctionResultEventArgs args = new FunctionResultEventArgs();
            args.Function = _currentFunction;
            // Any code other than None marks the result Failed, but the position bytes are still
            // sent.
            if (code == PelredexPositioningErrorCode.None)
                args.FunctionResult = PelredexFunctionResult.OK;
            else
                args.FunctionResult = PelredexFunctionResult.Failed;
            args.Data = new RawData(data, 0, 36);

            _dispatcher.OnFunctionReturn(this, args);
        }

        /// <summary>
        /// Replies with no data, tagged with _currentFunction.
        /// </summary>
        private void SendNotSupported()
        {
            FunctionResultEventArgs args = new FunctionResultEventArgs();
            args.Function = _currentFunction;
            args.FunctionResult = PelredexFunctionResult.NotSupported;

            _dispatcher.OnFunctionReturn(this, args);
        }



        /// <summary>
        /// Stops the tracking.
        /// </summary>
        public void StopTracking()
        {
            // Stops all reporting without sending any reply.
            _timer.Stop();
            _timeoutTimer.Stop();
            _currentFunction = null;
        }
    }
}
