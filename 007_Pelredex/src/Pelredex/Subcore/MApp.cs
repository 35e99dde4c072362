/*
 * Runs one app on its own logical flow. The main method started by Start runs on the thread pool
 * and blocks only in Wait, which sleeps until another thread queues a message or an event and then
 * runs the queued work on the app's flow. Other threads never call handlers directly: they Post
 * closures or enqueue messages and call Signal, which completes the task the waiter sleeps on. A
 * separate reader loop turns client frames into posted events, and a generation counter lets
 * Suspend, Terminate or a new reader retire an older loop. NSPipe and ConnDescr must be set before
 * Start, because the reader uses both.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Pelredex.InterfaceAPI;

namespace Pelredex.Subcore
{
    /// <summary>
    /// Base of every app and service of a sandbox. Messages from other apps, client input and
    /// timers are queued and dispatched on the app's own flow, inside Wait; an app with a client
    /// reads the client's frames from its pipe until a login command hands the connection back to
    /// the app manager.
    /// </summary>
    public abstract class MApp
    {
        public enum EventType
        {
            Any,
            Message
        }

        /// <summary>
        /// Messages from other apps; Dispatch drains them before any event.
        /// </summary>
        private ConcurrentQueue<IntMessage> _messages = new ConcurrentQueue<IntMessage>();
        /// <summary>
        /// Closures posted from other threads, which run in posting order on the app's flow.
        /// </summary>
        private ConcurrentQueue<System.Action> _events = new ConcurrentQueue<System.Action>();
        /// <summary>
        /// The one-shot task the waiting flow sleeps on. It is null when nobody waits or right
        /// after Signal takes it, so each wait creates a fresh one under _signalLock.
        /// </summary>
        private TaskCompletionSource<bool> _signal;
        private object _signalLock = new object();
        private bool _terminated;
        private bool _suspended;
        /// <summary>
        /// Suspend, Terminate and every new reader increment this. A reader keeps the value it
        /// started with and quits when the two no longer match. Example: the first reader gets 1,
        /// Suspend makes it 2, and that reader returns at its next check without reporting a
        /// disconnection.
        /// </summary>
        private int _readGeneration;

        /// <summary>
        /// Set by PrepareForWaiting. SendMessage compares by reference, so only that exact message
        /// object completes _awaitedAnswer.
        /// </summary>
        private IntMessage _awaitedMessage;
        private TaskCompletionSource<bool> _awaitedAnswer;

        internal event Action<object, EventArgs<char>> Inputted;
        internal event Action<object, EventArgs<int>> ControlTrigged;
        internal event Action<object, EventArgs> ScreenResized;
        internal event Action<object, byte[], int, int> FunctionReturned;
        internal event Action<object, EventArgs> Waited;
        internal event Action<object, EventArgs> Redrawed;
        internal event Action<object, byte[], int, int> ControlDataRecieved;
        internal event Action<object, IList<int>> ImagesRemoved;
        internal event Action<object, EventArgs> Suspended;
        internal event Action<object, EventArgs> Resumed;
        internal event Action<object, ushort, PortRegistrationResult> PortRegistered;
        internal event Action<object, ushort, NSPipe> NewConnectionReceived;
        internal event Action<object, ushort, int, Buffer> TcpRecieved;
        internal event Action<object, ushort, int> TcpClosed;

        internal abstract Task MAppMain();

        public uint AppId { get; internal set; }

        public string Name { get; internal set; }

        internal AppManager AppManager { get; set; }

        internal NSPipe NSPipe { get; set; }

        internal ClientConnDescr ConnDescr { get; set; }

        /// <summary>
        /// The login command the client sent last, for the app manager to process.
        /// </summary>
        internal Buffer LoginData { get; set; }

        internal byte[] SessionData { get; set; }

        internal LibraryDescr LibraryDescr { get; set; }

        internal ApplicationApi API { get; private set; }

        public uint ClientID { get { return ConnDescr != null ? ConnDescr.ClientId : 0; } }

        public CultureInfo Locale { get; private set; }

        #region Life cycle

        internal void Start()
        {
            // The invariant culture stays when there is no connection or when the runtime does not
            // know the client's locale.
            Locale = CultureInfo.InvariantCulture;
            if (ConnDescr != null)
            {
                API = new ApplicationApi(ConnDescr);
                try { Locale = CultureInfo.GetCultureInfo(ConnDescr.ClientInfo.Locale); }
                catch (CultureNotFoundException) { }
            }
            // The main method runs on the thread pool. Anything posted before its first wait stays
            // queued and is handled then.
            Task.Run(Run);
            if (NSPipe != null)
                StartReading();
        }

        private async Task Run()
        {
            try
            {
                await MAppMain();
            }
            catch (TerminateException) { }
            catch (Exception e)
            {
                InternalTrace("Exception: " + e);
            }
            // Set after the main method ends for any reason, so a reader that stops afterwards
            // does not report a disconnection.
            _terminated = true;
            InternalTrace("Terminated");
            if (AppManager != null)
                AppManager.Terminated(this);
        }

        /// <summary>
        /// Stops reading the client and drops what the app sends until Resume.
        /// </summary>
        internal void Suspend()
        {
            _suspended = true;
            // Retires the current reader. _suspended also keeps that reader from reporting a
            // disconnection when it ends.
            Interlocked.Increment(ref _readGeneration);
            if (API != null)
                API.Suspend();
            // The Suspended event is raised on the app's flow at its next Wait, not on the
            // caller's thread.
            Post(() =>
            {
                if (Suspended != null)
                    Suspended(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Continues on the pipe set in NSPipe; the app redraws its screen for the client.
        /// </summary>
        internal void Resume()
        {
            _suspended = false;
            if (API != null)
                API.Resume();
            // Starts a new reader with a new generation on whatever pipe NSPipe holds now.
            if (NSPipe != null)
                StartReading();
            Post(() =>
            {
                if (Resumed != null)
                    Resumed(this, EventArgs.Empty);
            });
            // Queued after Resumed, so handlers see Resumed first and then redraw.
            Post(() =>
            {
                if (Redrawed != null)
                    Redrawed(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Ends the app: its next wait throws TerminateException out of its main method.
        /// </summary>
        internal void Terminate()
        {
            _terminated = true;
            Interlocked.Increment(ref _readGeneration);
            // Wakes a sleeping WaitFor, which then sees _terminated and throws. Without this call
            // the app would keep sleeping until the next message arrived.
            Signal();
        }

        #endregion

        #region Waiting and dispatching

        /// <summary>
        /// Lets the app send what it drew, then waits for the next messages, client events or
        /// timers, handles them and returns.
        /// </summary>
        public async Task Wait()
        {
            // Raised synchronously on the app's flow, before it sleeps.
            if (Waited != null)
                Waited(this, EventArgs.Empty);
            await WaitFor(EventType.Any);
            Dispatch(EventType.Any);
        }

        /// <summary>
        /// With EventType.Message only the messages of other apps are handled; client events stay
        /// queued.
        /// </summary>
        public async Task Wait(EventType type)
        {
            await WaitFor(type);
            Dispatch(type);
        }

        /// <summary>
        /// Calls each callback on the app's flow every mills milliseconds while it returns true.
        /// </summary>
        protected void Schedule(long mills, params Func<bool>[] callbacks)
        {
            PelredexTimer.Schedule(this, mills, callbacks);
        }

        internal void Timer(PelredexTimer timer)
        {
            Post(timer.Reschedule);
        }

        /// <summary>
        /// The queue check and the creation of _signal happen under one lock, and Signal takes
        /// _signal under the same lock. So an item queued between the check and the await still
        /// completes the task already handed out. The loop repeats because a wake-up can come from
        /// an event while only messages are awaited.
        /// </summary>
        private async Task WaitFor(EventType type)
        {
            while (true)
            {
                TaskCompletionSource<bool> signal;
                lock (_signalLock)
                {
                    if (_terminated)
                        throw new TerminateException();
                    // With EventType.Message, a queued event wakes the loop but does not end the
                    // wait.
                    if (!_messages.IsEmpty || (type == EventType.Any && !_events.IsEmpty))
                        return;
                    if (_signal == null)
                        _signal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    signal = _signal;
                }
                await signal.Task;
            }
        }

        /// <summary>
        /// Drains messages first, then events (for Any only). Items queued while draining run in
        /// the same call, because each loop keeps dequeuing until its queue is empty. A message
        /// with no Receiver is dropped.
        /// </summary>
        private void Dispatch(EventType type)
        {
            IntMessage msg;
            while (_messages.TryDequeue(out msg))
            {
                if (msg.Receiver != null)
                    msg.Receiver.OnMessageReceived(msg);
            }
            System.Action action;
            while (type == EventType.Any && _events.TryDequeue(out action))
                action();
        }

        /// <summary>
        /// The task is taken and cleared under the lock but completed outside it. With
        /// RunContinuationsAsynchronously, the waiter resumes on another thread rather than inside
        /// this call. When nobody waits there is nothing to complete, and the next WaitFor finds
        /// the queued item in its check.
        /// </summary>
        private void Signal()
        {
            TaskCompletionSource<bool> signal;
            lock (_signalLock)
            {
                signal = _signal;
                _signal = null;
            }
            if (signal != null)
                signal.TrySetResult(true);
        }

        private void Post(System.Action action)
        {
            _events.Enqueue(action);
            Signal();
        }

        #endregion

        #region Messages of other apps

        /// <summary>
        /// Delivers a message to this app. The answer an Ask waits for completes that wait
        /// directly; any other message is handled on the app's next wait.
        /// </summary>
        internal void SendMessage(IntMessage msg)
        {
            // The awaited answer skips the queue and completes the Ask's wait directly, even while
            // the app is inside another Wait.
            TaskCompletionSource<bool> answer = null;
            lock (_signalLock)
            {
                if (ReferenceEquals(msg, _awaitedMessage))
                {
                    answer = _awaitedAnswer;
                    _awaitedMessage = null;
                }
            }
            if (answer != null)
            {
                answer.TrySetResult(true);
                return;
            }
            _messages.Enqueue(msg);
            Signal();
        }

        /// <summary>
        /// Must run before the asked app can reply. A reply that arrives earlier does not match
        /// _awaitedMessage and is queued as an ordinary message.
        /// </summary>
        internal void PrepareForWaiting(IntMessage msg)
        {
            lock (_signalLock)
            {
                _awaitedMessage = msg;
                _awaitedAnswer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }

        /// <summary>
        /// Returns the answer task set by PrepareForWaiting, so that call must come first.
        /// </summary>
        internal Task WaitForMessage()
        {
            return _awaitedAnswer.Task;
        }

        internal void HardWaitForMessage()
        {
            // Blocks the calling thread until the answer arrives.
            _awaitedAnswer.Task.Wait();
        }

        #endregion

        #region Service ports

        internal void PortRegisterResult(ushort port, PortRegistrationResult result)
        {
            Post(() =>
            {
                if (PortRegistered != null)
                    PortRegistered(this, port, result);
            });
        }

        internal void NewTcpConnection(ushort port, NSPort nsPort)
        {
            // The pipe is created on the calling thread; only the event runs on the app's flow.
            var pipe = new NSPipe(nsPort);
            Post(() =>
            {
                if (NewConnectionReceived != null)
                    NewConnectionReceived(this, port, pipe);
            });
        }

        internal void TcpReceive(ushort port, int connectionId, Buffer data)
        {
            Post(() =>
            {
                if (TcpRecieved != null)
                    TcpRecieved(this, port, connectionId, data);
            });
        }

        internal void TcpClose(ushort port, int connectionId)
        {
            Post(() =>
            {
                if (TcpClosed != null)
                    TcpClosed(this, port, connectionId);
            });
        }

        #endregion

        #region Client

        private void StartReading()
        {
            // Passes the freshly incremented generation, which retires any older reader. It also
            // passes the current session id, so a later disconnection names the session this
            // reader served.
            ReadClient(NSPipe, Interlocked.Increment(ref _readGeneration), ConnDescr.SessionId);
        }

        /// <summary>
        /// Reads the client's frames and queues them as events. A login frame is handed to the app
        /// manager and ends the reading; bytes after it stay in the connection for the next app.
        /// </summary>
        private async void ReadClient(NSPipe pipe, int generation, uint sessionId)
        {
            // chunk takes each receive. data holds the bytes not yet parsed, and count says how
            // many of them are valid from index 0.
            byte[] chunk = new byte[NSPort.normalBufferSize];
            byte[] data = new byte[NSPort.normalBufferSize];
            int count = 0;
            // Bytes left after the previous app's login frame. They are taken and cleared so that
            // only this reader parses them, ahead of anything new from the pipe.
            Buffer? last = ConnDescr.LastBuffer;
            ConnDescr.LastBuffer = null;
            if (last.HasValue)
            {
                data = Append(data, count, last.Value.Data, last.Value.Length);
                count = last.Value.Length;
            }
            try
            {
                while (true)
                {
                    int offset = 0;
                    // Example: 20 bytes hold frames of 12 and 16 bytes. The first frame is
                    // processed, but the second needs 16 bytes while only 8 remain. The loop
                    // breaks, those 8 bytes move to the front, and the reader receives more.
                    while (count - offset >= PelredexParser.HeaderSize)
                    {
                        int length = (int)PelredexParser.ParseCaption(data, offset, count).Length;
                        // A length below the header size would never advance offset, so the frame
                        // is rejected.
                        if (length < PelredexParser.HeaderSize)
                            throw new Exceptions.ParsingException();
                        if (count - offset < length)
                            break;
                        // Checked before acting on each frame, so a retired reader hands nothing
                        // on.
                        if (generation != _readGeneration)
                            return;
                        // Byte 3 is the code byte of the frame's caption.
                        if (data[offset + 3] == (byte)CommandCode.KCmdLogin)
                        {
                            // A small login goes into a pooled buffer; a larger one goes into a
                            // fresh array of exact size.
                            byte[] login = length <= NSPort.shortBufferSize ? PelredexParser.StandardBufferPool.GetBuffer() : new byte[length];
                            System.Buffer.BlockCopy(data, offset, login, 0, length);
                            LoginData = new Buffer(login, length);
                            offset += length;
                            // Whatever followed the login is kept in LastBuffer for the reader of
                            // the next app.
                            if (count > offset)
                            {
                                byte[] rest = new byte[count - offset];
                                System.Buffer.BlockCopy(data, offset, rest, 0, rest.Length);
                                ConnDescr.LastBuffer = new Buffer(rest, rest.Length);
                            }
                            AppManager.LoginData(this);
                            return;
                        }
                        // Each frame gets its own copy, because data is compacted and reused while
                        // queued handlers may still hold the frame.
                        byte[] frame = new byte[length];
                        System.Buffer.BlockCopy(data, offset, frame, 0, length);
                        ProcessFrame(frame);
                        offset += length;
                    }
                    // Moves the unparsed tail to the start of data.
                    count -= offset;
                    System.Buffer.BlockCopy(data, offset, data, 0, count);

                    int received = await pipe.Recieve(chunk, 0, chunk.Length);
                    if (generation != _readGeneration)
                        return;
                    // A result of zero or less means the pipe is closed. The loop ends, and a
                    // disconnection may be reported below.
                    if (received <= 0)
                        break;
                    data = Append(data, count, chunk, received);
                    count += received;
                }
            }
            catch (Exception e)
            {
                InternalTrace("Exception in reading client: " + e);
            }
            // Only the current reader of a running, unsuspended app reports the disconnection,
            // whether the pipe closed or reading threw.
            if (generation == _readGeneration && !_suspended && !_terminated)
                AppManager.Disconnected(this, sessionId);
        }

        /// <summary>
        /// Grows data to the larger of twice its size and the size needed. An 8-byte array holding
        /// 6 bytes and receiving 5 becomes 16 bytes; receiving 20 instead makes it 26.
        /// </summary>
        private static byte[] Append(byte[] data, int count, byte[] bytes, int length)
        {
            if (count + length > data.Length)
            {
                byte[] larger = new byte[Math.Max(data.Length * 2, count + length)];
                System.Buffer.BlockCopy(data, 0, larger, 0, count);
                data = larger;
            }
            System.Buffer.BlockCopy(bytes, 0, data, count, length);
            return data;
        }

        /// <summary>
        /// Turns the sections of one client frame into events of the app, handled together. The
        /// control data that follows an event is applied before the event itself.
        /// </summary>
        private void ProcessFrame(byte[] frame)
        {
            // end is the frame's full length, as the reader took it from the caption.
            int end = frame.Length;
            var code = (CommandCode)frame[3];
            // A whole internalize frame only asks for a redraw.
            if (code == CommandCode.KCmdInternalize)
            {
                Post(() =>
                {
                    if (Redrawed != null)
                        Redrawed(this, EventArgs.Empty);
                });
                return;
            }
            // Frames with any other code, and event frames too short for the 12-byte frame header,
            // are ignored.
            if (code != CommandCode.KCmdEvent && code != CommandCode.KCmdExternalize || end < PelredexParser.FrameHeaderSize)
                return;

            var controlData = new List<System.Action>();
            var events = new List<System.Action>();
            int offset = PelredexParser.FrameHeaderSize;
            // Sections follow the frame header back to back, each sized by its own caption.
            while (offset + PelredexParser.HeaderSize <= end)
            {
                SectionCaption section = PelredexParser.ParseCaption(frame, offset, end);
                int sectionEnd = offset + (int)section.Length;
                int data = offset + PelredexParser.HeaderSize;
                if (section.Length < PelredexParser.HeaderSize || sectionEnd > end)
                    throw new Exceptions.ParsingException();
                // The closures below capture locals declared inside this iteration, so each
                // closure keeps its own section's values.
                int sectionOffset = offset;
                switch (section.Code)
                {
                    case CommandCode.KCmdControlData:
                        // Control data handlers get the frame, the section start and the section
                        // length.
                        controlData.Add(() =>
                        {
                            if (ControlDataRecieved != null)
                                ControlDataRecieved(this, frame, sectionOffset, (int)section.Length);
                        });
                        break;

                    case CommandCode.KCmdKeyEvent:
                        // The character code is read one byte into the payload.
                        var key = (char)PelredexParser.Get16(frame, data + 1, sectionEnd);
                        events.Add(() =>
                        {
                            if (Inputted != null)
                                Inputted(this, new EventArgs<char>(key));
                        });
                        break;

                    case CommandCode.KCmdControlEvent:
                        // The control id is read two bytes into the payload.
                        int controlId = PelredexParser.Get16(frame, data + 2, sectionEnd);
                        events.Add(() =>
                        {
                            if (ControlTrigged != null)
                                ControlTrigged(this, new EventArgs<int>(controlId));
                        });
                        break;

                    case CommandCode.KCmdScreenResizeEvent:
                        // The screen size is updated here on the reader thread, before the posted
                        // event runs. The client info is read, changed and written back.
                        var info = ConnDescr.ClientInfo;
                        info.ScreenSize = new GraphicsModel.PelredexSize(PelredexParser.Get16(frame, data, sectionEnd), PelredexParser.Get16(frame, data + 2, sectionEnd));
                        ConnDescr.ClientInfo = info;
                        events.Add(() =>
                        {
                            if (ScreenResized != null)
                                ScreenResized(this, EventArgs.Empty);
                        });
                        break;

                    case CommandCode.KCmdClientCacheEvent:
                        // A 16-bit count comes first, then 4-byte ids. With a count of 2, the ids
                        // are at data + 2 and data + 6, and each read is checked against
                        // sectionEnd.
                        int count = PelredexParser.Get16(frame, data, sectionEnd);
                        var images = new List<int>();
                        for (int i = 0; i < count; i++)
                            images.Add((int)PelredexParser.Get32(frame, data + 2 + 4 * i, sectionEnd));
                        events.Add(() =>
                        {
                            if (ImagesRemoved != null)
                                ImagesRemoved(this, images);
                        });
                        break;

                    case CommandCode.KCmdFuncResult:
                        events.Add(() =>
                        {
                            // Unlike control data, these handlers get the section start and its
                            // end offset.
                            if (FunctionReturned != null)
                                FunctionReturned(this, frame, sectionOffset, sectionEnd);
                        });
                        break;
                }
                // Sections with other codes are skipped by moving on to their end.
                offset = sectionEnd;
            }
            // One posted action covers the whole frame, so all its sections are handled in the
            // same dispatch, with control data before events whatever their order in the frame.
            Post(() =>
            {
                controlData.ForEach(action => action());
                events.ForEach(action => action());
            });
        }

        #endregion

        #region Trace

        protected internal void Trace(string message)
        {
            // Prefixes the client id and app name, giving for example "(0) name: text" when no
            // connection is set.
            Subcore.Trace.LogWrite("(" + ClientID + ") " + Name + ": " + message);
        }

        internal void InternalTrace(string message)
        {
            Trace(message);
        }

        #endregion
    }
}
