/*
 * An abstract application base that connects runtime events to a Screen and its painter, then
 * hands control to the subclass through MainOverride. MAppMain does the setup in a fixed order: it
 * starts the ping timer, subscribes the event handlers, builds the painter and Screen, and creates
 * the string table. Screen, the painter and the string table are therefore null until MAppMain has
 * run. Control and input events set a pending-client-event flag, which the Waited handler either
 * clears by drawing or answers with an empty command. Asynchronous function calls are tracked as
 * CallHandler instances, keyed by a 16-bit call ID, and FunctionReturned dispatches each reply to
 * its handler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Pelredex.Subcore;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Net.Sockets;
using System.Xml;
using System.Collections.Generic;
using System.Net;

namespace Pelredex.Graphics
{
    /// <summary>
    /// The class that relizes the GUI representations of an application
    /// </summary>
    public abstract class MExtendedThreadApp : MApp
    {
        /// <summary>
        /// Set by control and key input events. Cleared by FlushGraphics after a draw and at the
        /// end of every Waited pass.
        /// </summary>
        private bool _clientEvent;
        /// <summary>
        /// Created in MAppMain from Locale, so AddLocalizedResource and GetLocalizedString need
        /// MAppMain to have run first.
        /// </summary>
        private LocalizedStringTable _strTable;
        private IPainter _painter;
        /// <summary>
        /// Created on Suspended with TerminatePeriod as its due time, and disposed on Resumed.
        /// </summary>
        private Timer _terminateTimer;

        /// <summary>
        /// Subclass entry point. It is awaited last in MAppMain, after the painter, Screen and
        /// string table exist.
        /// </summary>
        protected abstract Task MainOverride();

        /// <summary>
        /// A property that provides all the stuff related to the screen, such as its size, resolution(DPI), color scheme, dipslay density and so on
        /// </summary>
        public Screen Screen { get; private set; }

        /// <summary>
        /// The approximate connection speed
        /// </summary>
        public double ApproximateSpeed
        {
            get
            {
                // With no sender attached this returns 0.0 instead of dereferencing null.
                if(ConnDescr.Sender != null)
                    return ConnDescr.Sender.ApproxSpeed;
                return 0.0;
            }
        }

        /// <summary>
        /// Reads and writes go straight to the painter, which exists only after MAppMain.
        /// </summary>
        public int Quality
        {
            get { return _painter.Quality; }
            set { _painter.Quality = value; }
        }

        /// <summary>
        /// Delay between a Suspended event and the call to Terminate, unless Resumed disposes the
        /// timer first.
        /// </summary>
        internal TimeSpan TerminatePeriod { get; set; }

        protected ScreenOrientation ScreenOrientaion
        {
            get
            {
                if(Screen.PhysicalWidth / Screen.PhysicalHeight >= 1)
                    return ScreenOrientation.Landscape;
                else if(Screen.PhysicalWidth / Screen.PhysicalHeight <= 0)
                    return ScreenOrientation.Portrait;
                else
                    return ScreenOrientation.Undefined;
            }
        }

        /// <summary>
        /// Screen stays null until MAppMain builds it from the painter.
        /// </summary>
        protected MExtendedThreadApp()
        {
            Screen = null;
        }

        /// <summary>
        /// Sealed, so subclasses put their startup logic in MainOverride. Handlers are subscribed
        /// before Screen exists, so an event raised before Screen is assigned would reach a null
        /// Screen.
        /// </summary>
        internal sealed override async Task MAppMain()
        {
            _pingTimer = new Timer(PingTimerFire);
            // A zero due time fires the first ping at once, then the timer repeats every minute.
            _pingTimer.Change(new TimeSpan(0,0,0,0,0), new TimeSpan(0,1,0));
            Inputted += MExtendedThreadApp_Inputted;
            ControlTrigged += MExtendedThreadApp_ControlTrigged;
            ScreenResized += MExtendedThreadApp_ScreenResized;
            FunctionReturned += MExtendedThreadApp_FunctionReturned;
            Waited += MExtendedThreadApp_Waited;
            Redrawed += MExtendedThreadApp_Redrawed;
            ControlDataRecieved += MExtendedThreadApp_ControlDataRecieved;
            ImagesRemoved += MExtendedThreadApp_ImagesRemoved;

            Suspended += MExtendedThreadApp_Suspended;
            Resumed += MExtendedThreadApp_Resumed;


            // The Basic UI model gets BasicPainter; every other model gets NativeBasicPainter.
            if(API.Info.UIModel == PelredexUIModel.Basic)
                _painter = new BasicPainter(API, AppId);
            else
                _painter = new NativeBasicPainter(API, AppId);
            Screen = new Screen(_painter);
            Screen.Init();

            _strTable = new LocalizedStringTable(Locale);
            await MainOverride();
        }

        /// <summary>
        /// Disposes the terminate timer that Suspended armed, so Terminate does not run. It then
        /// replaces any ping timer with a fresh one that fires at once and then every minute.
        /// </summary>
        void MExtendedThreadApp_Resumed(object arg1, EventArgs arg2)
        {
            _terminateTimer.Dispose();
            if(_pingTimer != null)
            {
                _pingTimer.Dispose();
                _pingTimer = null;
            }
            _pingTimer = new Timer(PingTimerFire);
            _pingTimer.Change(new TimeSpan(0, 0, 0, 0, 0), new TimeSpan(0, 1, 0));
        }

        private Timer _pingTimer;
        /// <summary>
        /// When API.Ping is true, sends a Ping command whose payload is one 32-bit zero. Both
        /// branches leave API.Ping set to true.
        /// </summary>
        private void PingTimerFire(object obj)
        {
            if(API.Ping)
            {
                var nullmsg = PelredexBinaryMessage.GetInstance(CommandCode.Ping);
                nullmsg.Add32(0);
                nullmsg.FinalizeMessage();
                API.SendMessage(nullmsg);
                API.Ping = true;
            }
            else
                API.Ping = true;
        }

        /// <summary>
        /// Stops pinging, drops the whole image cache and arms the terminate timer. If Resumed does
        /// not arrive within TerminatePeriod, Terminate runs on a timer thread.
        /// </summary>
        void MExtendedThreadApp_Suspended(object arg1, EventArgs arg2)
        {
            _pingTimer.Dispose();
            _pingTimer = null;
            _painter.ImageCacheDrop();

            _terminateTimer = new Timer(new TimerCallback((o) => Terminate()));
            _terminateTimer.Change(TerminatePeriod, new TimeSpan(-1));
        }

        /// <summary>
        /// Drops only the cached images whose ids are listed; the rest of the cache is kept.
        /// </summary>
        void MExtendedThreadApp_ImagesRemoved(object arg1, IList<int> arg2)
        {
            foreach(int id in arg2)
                _painter.ImageCacheDrop(id);
        }

        /// <summary>
        /// Draws only when the painter is marked invalid. It clears that mark and the pending
        /// client event, so the next Waited pass sends no empty command.
        /// </summary>
        protected void FlushGraphics()
        {
            if(Screen.Painter.InvalidateFlag)
            {
                Screen.Draw();
                Screen.Painter.InvalidateFlag = false;
                _clientEvent = false;
            }
        }

        void MExtendedThreadApp_ControlDataRecieved(object arg1, byte[] arg2, int arg3, int arg4)
        {
            Screen.ProcessControlData(arg2, arg3, arg4);
        }

        /// <summary>
        /// The call ID is read as a 16-bit value at offset+6, matching CallHandler IDs masked to 16
        /// bits. Replies whose ID has no registered handler are ignored.
        /// </summary>
        void MExtendedThreadApp_FunctionReturned(object arg1, byte[] data, int offset, int length)
        {
            int callID = PelredexParser.Get16(data, offset+6, length);
            CallHandler h = FindCallHandler(callID);
            if(h != null)
            {
                h.OnFunctionCallEvent(data, offset, length);
            }
        }

        /// <summary>
        /// The image cache is dropped before the subclass hook runs, and Screen handles the resize
        /// last.
        /// </summary>
        void MExtendedThreadApp_ScreenResized(object arg1, EventArgs arg2)
        {
            _painter.ImageCacheDrop();
            OnScreenResizeEventOverride();
            Screen.OnScreenResizeEvent();
        }

        protected virtual void OnScreenResizeEventOverride()
        {
            
        }

        void MExtendedThreadApp_ControlTrigged(object arg1, EventArgs<int> arg2)
        {
            _clientEvent = true;
            Screen.OnPelredexEvent(arg2.Value);
        }

        void MExtendedThreadApp_Redrawed(object arg1, EventArgs arg2)
        {
            Screen.Draw();
        }

        private List<int> requestedImages = new List<int>();
        /// <summary>
        /// A pending invalidation is drawn. Otherwise, if a control or key event arrived since the
        /// last pass, a finalized CommandCode.None message with no payload is sent. In both cases
        /// the flag ends up cleared.
        /// </summary>
        void MExtendedThreadApp_Waited(object arg1, EventArgs arg2)
        {
            if(Screen.Painter.InvalidateFlag)
            {
                Screen.Draw();
                Screen.Painter.InvalidateFlag = false;
            }
            else
            {
                if(_clientEvent)
                {
                    PelredexBinaryMessage command = PelredexBinaryMessage.GetInstance(CommandCode.None);
                    command.FinalizeMessage();
                    ConnDescr.Sender.SendBinaryMessage(command);                    
                }
            }
            _clientEvent = false;
        }

        [Obsolete("Do not use keyboard commands")]
        public event TypedEventHandler<object, EventArgs<char>> KeyPressed;

        /// <summary>
        /// Marks a client event, then forwards the character to KeyPressed subscribers.
        /// </summary>
        void MExtendedThreadApp_Inputted(object arg1, EventArgs<char> arg2)
        {
            _clientEvent = true;
            if(KeyPressed != null)
                KeyPressed(this, arg2);
        }

        /// <summary>
        /// Only the Emulator phone type gets the notification; every other type returns after the
        /// trace.
        /// </summary>
        protected internal void SendNotification(string message)
        {
            Trace("Send notification");
            PhoneType type = API.Info.PhoneType;
            switch(type)
            {
                case PhoneType.Emulator:
                    SendNotificationToEmulator(message);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Being async void, it catches and traces every exception, because none could reach the
        /// caller. It connects to port 5895 on the loopback address, writes the client ID, app ID
        /// and message, and waits for one byte back before closing.
        /// </summary>
        private async void SendNotificationToEmulator(string message)
        {
            try
            { 
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("Push");
                doc.AppendChild(root);
                root.SetAttribute("clientId", ClientID.ToString());
                root.SetAttribute("appId", AppId.ToString());
                root.SetAttribute("message", message);

                var client = new TcpClient();
                await client.ConnectAsync(IPAddress.Parse("127.0.0.1"), 5895);
                PelredexBinaryMessage data = PelredexBinaryMessage.GetInstance();
                data.Add32(ClientID);
                data.Add32(AppId);
                data.AddString(message);
                var stream = client.GetStream();
                await stream.WriteAsync(data.Buffer, 0, data.CommandSize);
                // This single-byte read completes only when the peer sends a byte or closes the
                // stream.
                await client.GetStream().ReadAsync(new byte[1], 0, 1);
                client.Close();
                data.Realese();
            }
            catch(Exception ex)
            {
                Trace("Emulator push exception: " + ex.ToString());
            }
        }

        public void AddLocalizedResource(string name, Assembly assembly)
        {
            _strTable.AddResource(name, assembly);
        }

        public string GetLocalizedString(string name)
        {
            return _strTable.GetString(name);
        }

        internal void AddCallHandler(CallHandler hnd)
        {
            // Indexer assignment, so a handler with the same CallID silently replaces the earlier
            // one.
            _callHandlers[hnd.CallID] = hnd;
        }

        internal void RemoveCallHandler(int callID)
        {
            // Removing an ID that is not registered does nothing.
            _callHandlers.Remove(callID);
        }

        internal CallHandler FindCallHandler(int callID)
        {
            // Returns null when no handler is registered for the ID.
            CallHandler h;
            _callHandlers.TryGetValue(callID, out h);
            return h;
        }

        private Dictionary<int, CallHandler> _callHandlers = new Dictionary<int,CallHandler>();

        /// <summary>
        /// Under the Light scheme, Black and White swap, as do LightGray and DarkGray. For example,
        /// Colors.Black becomes Colors.White. Other colors, and every color under other schemes,
        /// come back unchanged.
        /// </summary>
        public Color ByColorScheme(Color color)
        {
            if(Screen.ColorScheme == ColorScheme.Light)
            {
                if(color == Colors.Black)
                    return Colors.White;
                if(color == Colors.White)
                    return Colors.Black;
                if(color == Colors.LightGray)
                    return Colors.DarkGray;
                if(color == Colors.DarkGray)
                    return Colors.LightGray;

                return color;
            }
            else
                return color;
        }

        /// <summary>
        /// Base for asynchronous device function calls. Each instance takes an ID when constructed,
        /// registers itself through AddCallHandler when a request is sent, and receives the reply
        /// through OnFunctionCallEvent. The constructor reads app.Screen.Painter, so handlers must
        /// be constructed after MAppMain.
        /// </summary>
        public abstract class CallHandler
        {
            internal IPainter Painter { get; private set; }
            internal int CallID { get; set; }
            public FunctionRC RC { get; private set; }
            internal MExtendedThreadApp App { get; set; }

            internal CallHandler(MExtendedThreadApp app)
            {
                App = app;
                Painter = app.Screen.Painter;
                // The shared counter starts at 1 and is masked to 16 bits, so IDs wrap: counter
                // 65536 gives 0 and 65537 gives 1. A wrapped ID that matches a still-registered
                // handler replaces it in AddCallHandler.
                CallID = callIdCounter++ & 0xFFFF;
                RC = FunctionRC.None;
            }

            internal virtual void OnFunctionCallEvent(byte[] data, int offset, int length)
            {
                // The return code is the byte at offset+8, which is why subclasses start reading
                // their payload at offset+9.
                RC = (FunctionRC)PelredexParser.Get8(data, offset+8, length);
            }

            private static int callIdCounter = 1;
            
        }

        /// <summary>
        /// Keeps the neutral and localized resource managers in two parallel lists of equal length.
        /// The most recently added pair sits at index 0, so it is searched first.
        /// </summary>
        internal class LocalizedStringTable
        {
            private List<ResourceManager> rmNeutral;
            private List<ResourceManager> rmLocalized;
            private CultureInfo locale;

            internal LocalizedStringTable(CultureInfo _locale)
            {
                locale = _locale;
                rmNeutral = new List<ResourceManager>();
                rmLocalized = new List<ResourceManager>();
            }

            internal void AddResource(string resName, Assembly assembly)
            {
                // For locale "en-US" this gives ".en_US.", so a localized match is any manifest
                // name containing ".en_US." followed by resName. A neutral match needs
                // "Resources." + resName + ".".
                string cultureName = "."+locale.Name.Replace('-', '_')+".";
                ResourceManager neutralResourceManager = null;
                ResourceManager localedResourceManager = null;
                foreach(string rname in assembly.GetManifestResourceNames())
                {
                    if(rname.Contains("Resources." + resName + "."))
                        neutralResourceManager = new ResourceManager(rname.Replace(".resources", ""), assembly);
                    if(rname.Contains(cultureName + resName))
                        localedResourceManager = new ResourceManager(rname.Replace(".resources", ""), assembly);

                    // The loop stops early once both kinds are found. A kind that is never found
                    // stays null, and the null is still inserted so the two lists keep matching
                    // indexes.
                    if(neutralResourceManager != null && localedResourceManager != null)
                        break;
                }
                rmNeutral.Insert(0, neutralResourceManager);
                rmLocalized.Insert(0, localedResourceManager);
            }

            /// <summary>
            /// For each pair, newest first, the localized manager is tried before the neutral one,
            /// and the first non-null string wins. Literal backslash-n sequences become newlines.
            /// If no manager has the name, the result is null.
            /// </summary>
            internal string GetString(string strName)
            {
                int i = 0;
                string ret = null;
                for(; i < (rmNeutral.Count); ++i)
                {
                    if(rmLocalized[i] != null)
                        ret = rmLocalized[i].GetString(strName);

                    if(ret == null && rmNeutral[i] != null)
                        ret = rmNeutral[i].GetString(strName);

                    if(ret != null)
                    {
                        ret = ret.Replace("\\n", "\n");
                        break;
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Start registers the handler and sends an Enable request with the mode, Timeout and
        /// Interval, each written through the painter. Stop sends Disable and unregisters. Replies
        /// fill the read-only position fields and raise GotLastPosition.
        /// </summary>
        public sealed class LocationMonitor : CallHandler
        {
            public PositioningMode RequiredPositioningMode { get; set; }
            public int Timeout { get; set; }
            public int Interval { get; set; }

            public PositioningMode PositioningMode { get; private set; }
            public PositioningFunctionRC SpecificRC { get; private set; }
            public double Latitude { get; private set; }
            public double Longitude { get; private set; }
            
            public int Altitude { get; private set; }
            public int HAccuracy { get; private set; }
            public int VAccuracy { get; private set; }
            public int LastInterval { get; private set; }
            public double Bearing { get; private set; }

            public LocationMonitor(MExtendedThreadApp app) : base(app)
            {
                // Defaults are best available mode, Timeout 15000 and Interval 0. The -1 values
                // mark fields not yet filled by a reply.
                RequiredPositioningMode = PositioningMode.BestAvailable;
                Timeout = 15000;
                Interval = 0;

                PositioningMode = PositioningMode.None;
                SpecificRC = PositioningFunctionRC.None;
                Latitude = 0.0;
                Longitude = 0.0;
                Altitude = -1;
                HAccuracy = -1;
                VAccuracy = -1;
                LastInterval = -1;
                Bearing = -1; 
            }

            public void Start()
            {
                App.AddCallHandler(this);
                Painter.StartFuncCall();
                Painter.NewFuncCallSection(SectionCodes.KCmdFuncCall, FuncCodes.KFuncCodePositioning, CallID);
                Painter.Add8((int)LocationOpCodes.Enable);
                Painter.Add8((int)RequiredPositioningMode);
                Painter.Add16(Timeout);
                Painter.Add16(Interval);
                Painter.FinishFuncCall();
            }

            public void Stop()
            {
                Painter.StartFuncCall();
                Painter.NewFuncCallSection(SectionCodes.KCmdFuncCall, FuncCodes.KFuncCodePositioning, CallID);
                Painter.Add8((int)LocationOpCodes.Disable);
                Painter.FinishExternalize();
                App.RemoveCallHandler(CallID);
            }

            
            
            /// <summary>
            /// After the return code, the payload holds the mode byte, the specific RC byte,
            /// latitude and longitude as 8-byte doubles, three 16-bit values, a 32-bit last
            /// interval and a bearing double. Bearing therefore starts at offset+37.
            /// </summary>
            internal override void OnFunctionCallEvent(byte[] data, int offset, int length)
            {
                base.OnFunctionCallEvent(data, offset, length);
                if(RC == FunctionRC.OK)
                {
                    offset = offset + 9;
                    PositioningMode = (PositioningMode)PelredexParser.Get8(data, offset, length);
                    ++offset;
                    SpecificRC = (PositioningFunctionRC)PelredexParser.Get8(data, offset, length);
                    ++offset;
                    Latitude = PelredexParser.GetDouble(data, offset, length);
                    offset = (offset + 8);
                    Longitude = PelredexParser.GetDouble(data, offset, length);
                    offset = (offset + 8);
                    Altitude = PelredexParser.Get16(data, offset, length);
                    offset = (offset + 2);
                    HAccuracy = PelredexParser.Get16(data, offset, length);
                    offset = (offset + 2);
                    VAccuracy = PelredexParser.Get16(data, offset, length);
                    offset = (offset + 2);
                    LastInterval = (int)PelredexParser.Get32(data, offset, length);
                    offset = (offset + 4);
                    Bearing = PelredexParser.GetDouble(data, offset, length);
                    // With Interval 0 the monitor is single-shot and unregisters after its first
                    // OK reply. With a nonzero Interval it stays registered for further replies.
                    if(Interval == 0)
                        App.RemoveCallHandler(CallID);
                }
                else
                    App.RemoveCallHandler(CallID);
                // Raised after every reply, including failures. After a failure, the position
                // fields keep their values from the previous reply.
                if(GotLastPosition != null)
                    GotLastPosition(this, new EventArgs<int>(CallID));
            }

            public event TypedEventHandler<LocationMonitor, EventArgs<int>> GotLastPosition;
        }

        /// <summary>
        /// Read registers the handler and sends the requested barcode types as a 16-bit value. The
        /// handler unregisters itself after the first reply.
        /// </summary>
        public class BarcodeReader : CallHandler
        {
            public BarcodeTypes BarcodeType { get; set; }

            public string MainData { get; private set; }
            public string AdditionalData { get; private set; }

            public BarcodeReader(MExtendedThreadApp app) : base(app)
            {
                BarcodeType = BarcodeTypes.All;
                MainData = "";
                AdditionalData = "";
            }

            public void Read()
            {
                App.AddCallHandler(this);
                Painter.StartFuncCall();
                Painter.NewFuncCallSection(SectionCodes.KCmdFuncCall, FuncCodes.KFuncCodeBarcodes, CallID);
                Painter.Add16((int)BarcodeType);
                Painter.FinishExternalize();
            }

            internal override void OnFunctionCallEvent(byte[] data, int offset, int length)
            {
                base.OnFunctionCallEvent(data, offset, length);
                if(RC == FunctionRC.OK)
                {
                    offset = offset+9;
                    MainData = PelredexParser.GetString(data, offset, length);
                    // Skips MainData at two bytes per character plus two more, so "ABC" advances
                    // the offset by 8 bytes.
                    offset += (MainData.Length*2 + 2);
                    AdditionalData = PelredexParser.GetString(data, offset, length);
                }
                App.RemoveCallHandler(CallID);
                // Raised even when RC is not OK. In that case MainData still holds its previous
                // value, which is "" if no barcode was ever read.
                if(BarcodeReady != null)
                    BarcodeReady(this, new EventArgs<string>(MainData));
            }

            public event TypedEventHandler<BarcodeReader, EventArgs<string>> BarcodeReady;
        }
    }
}
