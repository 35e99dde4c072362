/*
 * Runs one soft-thread loop that owns the sandbox's registry of loaded apps, services, libraries,
 * inner ports and client connections. The entry methods never touch that state: each one wraps its
 * arguments in an Action, enqueues it and calls Set. Main then drains the queue in order and
 * dispatches on ActionType. Loaded app types are kept by UID, so a reloaded assembly gets back its
 * earlier id. Client connections are kept by client id, so a reconnecting client resumes its
 * suspended apps. A SandboxTermination action ends the loop, after which Main tears everything
 * down and reports each client as disconnected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Lifetime;
using System.Security;
using System.Threading.Tasks;
using Pelredex.Attributes;
using Pelredex.Graphics;
using Pelredex.InterfaceAPI;
using Buffer = Pelredex.Buffer;


namespace Pelredex.Subcore
{
    sealed class AppManager : SoftThread
    {
        /// <summary>
        /// There is one value per kind of request, and the switch in Main has a case for each of
        /// the thirteen.
        /// </summary>
        enum ActionType
        {
            StartNewApp,
            DllLoaded,
            DllUnloaded,
            LoginData,
            Disconnected,
            Terminated,
            RegisterLibrary,
            LoadStaticLibrary,
            RegisterInnerPort,
            CloseInnerPort,
            NewServiceConnection,
            SandboxTermination,
            AddGlobalApp,
        }


        /// <summary>
        /// Immutable message passed through the queue: Info carries the object argument and Num the
        /// integer one. Unsigned session and app ids are cast to int on enqueue and back to uint in
        /// Main, which round-trips the bits. Inner ports travel as int and are cast back to ushort.
        /// </summary>
        struct Action
        {
            internal readonly ActionType Type;
            internal readonly object Info;
            internal readonly int Num;


            internal Action(ActionType type, object info = null, int num = 0)
            {
                Type = type;
                Info = info;
                Num = num;
            }
        }


        /// <summary>
        /// Offset in the login buffer where the parsed caption starts; the switch-channel app id is
        /// read 4 bytes after it, at 16.
        /// </summary>
        private const int loginSubsectionOffset = 12;

        private Loader _loader;
        private SandboxProxy _proxy;
        private bool _logFile;
        private bool _releaseSandbox;

        /// <summary>
        /// App ids and service ids have separate counters, both starting at 1, so an app and a
        /// service can hold the same number. uint.MaxValue is reserved as the not-yet-assigned
        /// marker in DllLoaded.
        /// </summary>
        private uint _currentAppId = 1;
        private uint _currentServiceId = 1;

        private ConcurrentQueue<Action> _actionQueue = new ConcurrentQueue<Action>();
        private Dictionary<uint, ClientConnDescr> _clientConnections = new Dictionary<uint, ClientConnDescr>();
        private Dictionary<uint, AppTypeDescr> _appTypes = new Dictionary<uint, AppTypeDescr>();
        private Dictionary<uint, PelredexService> _services = new Dictionary<uint, PelredexService>();
        /// <summary>
        /// Keyed by UID and never cleared on unload, so a reloaded assembly finds its old
        /// descriptor and keeps its AppId.
        /// </summary>
        private Dictionary<string, AppTypeDescr> _uidApp = new Dictionary<string, AppTypeDescr>();
        private Dictionary<uint, string> _globalApp = new Dictionary<uint, string>();
        /// <summary>
        /// Global app ids requested through AddGlobalApp before their UID was loaded; DllLoaded
        /// consumes and removes each entry.
        /// </summary>
        private Dictionary<string, uint> _uidGlobalApp = new Dictionary<string, uint>();
        /// <summary>
        /// Client ids whose pipe is currently attached to an app; a client can remain in
        /// _clientConnections while absent here, with its apps suspended.
        /// </summary>
        private HashSet<uint> _connectedClients = new HashSet<uint>();
        private Dictionary<string, LibraryDescr> _libraries = new Dictionary<string, LibraryDescr>();
        /// <summary>
        /// Inner ports this manager has claimed through the proxy, mapped to the service that
        /// receives connections on them.
        /// </summary>
        private Dictionary<ushort, PelredexService> _innerPorts = new Dictionary<ushort, PelredexService>();


        /// <summary>
        /// While true, every pass of Main's loop calls _proxy.SandboxStarted after draining the
        /// queue, not only the first pass.
        /// </summary>
        internal bool Loaded { get; set; } = false;

        
        /// <summary>
        /// The fields are stored before Start() so Main sees them. Registering the shared sponsor
        /// with this object's remoting lease keeps the lease renewed while the manager runs; Main's
        /// finally block removes it through Unregister.
        /// </summary>
        [SecurityCritical]
        internal void Start(SandboxProxy proxy, bool logFile, bool releaseSandbox)
        {
            _proxy = proxy;
            _logFile = logFile;
            _releaseSandbox = releaseSandbox;

            (GetLifetimeService() as ILease).Register(PelredexSponsor.SharedSponsor);
            Start();
        }

        
        /// <summary>
        /// The descriptor is filled here on the calling thread. It is merged into
        /// _clientConnections only by the StartNewApp case, which may swap it for an existing
        /// descriptor with the same client id.
        /// </summary>
        internal void NewClientConnection(NSPort port, uint clientId, uint sessionId, uint appId, ClientInfo clientInfo, bool hasLocalAccess)
        {
            Trace.LogWrite("New connection: " + clientId);
            var descr = ClientConnDescr.GetDescr();
            descr.ClientId = clientId;
            descr.SessionId = sessionId;
            descr.CurrentAppId = appId;
            descr.ClientInfo = clientInfo;
            descr.HasLocalAccess = hasLocalAccess;
            descr.Pipe = new NSPipe(port);
            AddAction(new Action(ActionType.StartNewApp, descr));
        }


        internal void NewServiceConnection(NSPort port, ushort innerPort)
        {
            AddAction(new Action(ActionType.NewServiceConnection, port, innerPort));
        }


        internal void RegisterInnerPort(PelredexService service, ushort innerPort)
        {
            AddAction(new Action(ActionType.RegisterInnerPort, service, innerPort));
        }


        internal void CloseInnerPort(ushort innerPort)
        {
            AddAction(new Action(ActionType.CloseInnerPort, null, innerPort));
        }


        internal void DllLoaded(AppTypeDescr typeDescr)
        {
            AddAction(new Action(ActionType.DllLoaded, typeDescr));
        }


        internal void DllUnloaded(string uid)
        {
            AddAction(new Action(ActionType.DllUnloaded, uid));
        }


        internal void LoginData(MApp app)
        {
            AddAction(new Action(ActionType.LoginData, app));
        }


        /// <summary>
        /// The session id is carried so Main can ignore a disconnect that belongs to an earlier
        /// session of a client that has since reconnected.
        /// </summary>
        internal void Disconnected(MApp app, uint sessionId)
        {
            AddAction(new Action(ActionType.Disconnected, app, (int)sessionId));
        }


        internal void Terminated(MApp app)
        {
            AddAction(new Action(ActionType.Terminated, app));
        }


        internal void RegisterLibrary(string name, Type type)
        {
            AddAction(new Action(ActionType.RegisterLibrary, new LibraryDescr(name, type)));
        }


        internal void LoadStaticLibrary(Type type)
        {
            AddAction(new Action(ActionType.LoadStaticLibrary, type));
        }


        internal void TerminateSandbox()
        {
            AddAction(new Action(ActionType.SandboxTermination));
        }


        /// <summary>
        /// appId is the caller's id, not one from _currentAppId; it becomes an extra key in
        /// _appTypes that points at the UID's descriptor.
        /// </summary>
        internal void AddGlobalApp(uint appId, string appUID)
        {
            AddAction(new Action(ActionType.AddGlobalApp, appUID, (int)appId));
        }


        internal override async Task Main()
        {
            PelredexEnvironment.BaseDirectory = _proxy.DataDirectory;
            PelredexEnvironment.LibraryDirectory = _proxy.LibraryDirectory;
            PelredexEnvironment.AppDirectory = _proxy.AppDirectory;

            Trace.SetMessageCallback(_proxy.LogWrite);

            if (_logFile)
                Trace.SetLogFile(PelredexEnvironment.BaseDirectory + "logs.txt");

            Trace.LogWrite("*** App manager started ***");

            _loader = new Loader
            {
                AppManager = this
            };
            _loader.Start();

            try
            {
                Action action;

                while (true)
                {
                    // All queued actions are handled in enqueue order before the loop waits again.
                    // An exception from any case leaves the loop and reaches the catch blocks
                    // below.
                    while (_actionQueue.TryDequeue(out action))
                    {
                        switch (action.Type)
                        {
                            case ActionType.StartNewApp:
                                var conDescr = action.Info as ClientConnDescr;

                                // A known client id means a reconnect. The old descriptor keeps
                                // its apps, its running app is suspended, its old pipe is closed,
                                // and the new session, pipe, access flag and client info are
                                // copied onto it. The fresh descriptor is then dropped in favour
                                // of the old one.
                                if (_clientConnections.TryGetValue(conDescr.ClientId, out ClientConnDescr oldDescr))
                                {
                                    if (oldDescr.CurrentApp != null)
                                    {
                                        oldDescr.CurrentApp.Suspend();
                                        oldDescr.Pipe.Close();
                                        _connectedClients.Remove(conDescr.ClientId);
                                    }

                                    oldDescr.SessionId = conDescr.SessionId;
                                    oldDescr.CurrentAppId = conDescr.CurrentAppId;
                                    oldDescr.Pipe = conDescr.Pipe;
                                    oldDescr.HasLocalAccess = conDescr.HasLocalAccess;
                                    oldDescr.ClientInfo = conDescr.ClientInfo;

                                    conDescr = oldDescr;
                                }
                                else
                                    _clientConnections.Add(conDescr.ClientId, conDescr);

                                _connectedClients.Add(conDescr.ClientId);
                                StartApp(conDescr, conDescr.CurrentAppId);
                                break;

                            case ActionType.DllLoaded:
                                var typeDescr = action.Info as AppTypeDescr;
                                // A UID seen before keeps its stored descriptor and AppId; only
                                // the new AppClass is taken from the fresh load.
                                if (_uidApp.TryGetValue(typeDescr.UID, out AppTypeDescr unloadedDescr))
                                {
                                    unloadedDescr.AppClass = typeDescr.AppClass;
                                    typeDescr = unloadedDescr;

                                    // An id still present in _appTypes or _services means the
                                    // previous load was never unloaded. The duplicate is logged and
                                    // dropped.
                                    if (typeDescr.AppClass.IsSubclassOf(typeof(PelredexService))
                                        ? _services.ContainsKey(typeDescr.AppId)
                                        : _appTypes.ContainsKey(typeDescr.AppId))
                                    {
                                        Trace.LogWrite("App with such UID already exists: " + typeDescr.UID);
                                        break;
                                    }
                                }
                                else
                                {
                                    // uint.MaxValue marks a descriptor with no id yet; the service
                                    // or app branch below assigns the next value of its counter.
                                    typeDescr.AppId = uint.MaxValue;
                                    _uidApp.Add(typeDescr.UID, typeDescr);
                                }

                                // A global id requested earlier for this UID is attached now.
                                // Because the same descriptor object is stored, the AppName and
                                // TerminatePeriod set further down also apply under the global id.
                                if (_uidGlobalApp.TryGetValue(typeDescr.UID, out uint globalId))
                                {
                                    _appTypes[globalId] = typeDescr;
                                    _uidGlobalApp.Remove(typeDescr.UID);
                                    Trace.LogWrite("Register global app: " + globalId);
                                }

                                var appName = "Noname";
                                var terminatePeriod = TimeSpan.Zero;
                                // Without an AppDescriptionAttribute, the type is named Noname and
                                // gets a zero TerminatePeriod.
                                AppDescriptionAttribute descrAttr = typeDescr.AppClass.GetCustomAttribute<AppDescriptionAttribute>();
                                if (descrAttr != null)
                                {
                                    appName = descrAttr.Name;
                                    terminatePeriod = descrAttr.TerminatePeriod;
                                }

                                if (typeDescr.AppClass.IsSubclassOf(typeof(PelredexService)))
                                {
                                    Trace.LogWrite("Service \"" + appName + "\" loaded");

                                    if (typeDescr.AppId == uint.MaxValue)
                                        typeDescr.AppId = _currentServiceId++;

                                    // Activator.CreateInstance needs a public parameterless
                                    // constructor on the service type, and Dictionary.Add throws
                                    // if the id is already in _services.
                                    var newService = Activator.CreateInstance(typeDescr.AppClass) as PelredexService;
                                    newService.AppId = typeDescr.AppId;
                                    _services.Add(typeDescr.AppId, newService);

                                    newService.Name = appName;
                                    newService.AppManager = this;
                                    newService.Start();
                                }
                                else
                                {
                                    if (typeDescr.AppId == uint.MaxValue)
                                        typeDescr.AppId = _currentAppId++;

                                    _appTypes.Add(typeDescr.AppId, typeDescr);
                                    
                                    // Registration with the proxy is skipped in a release sandbox.
                                    // The id is narrowed to ushort, so only its low 16 bits reach
                                    // the proxy.
                                    if (!_releaseSandbox)
                                        _proxy.RegisterApp((ushort)typeDescr.AppId, appName);

                                    typeDescr.AppName = appName;
                                    typeDescr.TerminatePeriod = terminatePeriod;
                                    Trace.LogWrite("App \"" + appName + "\" registered: " + typeDescr.AppId);
                                }

                                // Each ServiceAttribute names a library assembly. A matching
                                // registered library is asked for a named instance with the
                                // attribute's parameters; attributes that name an unregistered
                                // library are skipped.
                                var servAttrs = typeDescr.AppClass.GetCustomAttributes<ServiceAttribute>();
                                foreach (var attr in servAttrs)
                                {
                                    if (_libraries.TryGetValue(attr.Assembly, out LibraryDescr libDescr))
                                        libDescr.InstanceWithName(attr.Name, _libraries, attr.Params);
                                }
                                break;

                            case ActionType.DllUnloaded:
                                var uid = action.Info as string;
                                // The indexer throws for a UID that was never loaded. The
                                // descriptor stays in _uidApp, so a later DllLoaded reuses its id.
                                typeDescr = _uidApp[uid];
                                
                                if (!typeDescr.AppClass.IsSubclassOf(typeof(PelredexService)))
                                {
                                    _appTypes.Remove(typeDescr.AppId);
                                    _proxy.UnRegisterApp((ushort)typeDescr.AppId);

                                    Trace.LogWrite("App unregistered: " + typeDescr.AppId);
                                }
                                else
                                {
                                    _services[typeDescr.AppId].Terminate();
                                    // The name is read before Remove, while the entry still
                                    // exists.
                                    Trace.LogWrite("Service terminated: \"" + _services[typeDescr.AppId].Name + "\"");
                                    _services.Remove(typeDescr.AppId);
                                }
                                break;

                            case ActionType.LoginData:
                                ProcessLoginData(action.Info as MApp);
                                break;

                            case ActionType.Disconnected:
                                var sessionId2 = (uint)action.Num;
                                var mapp = action.Info as MApp;
                                // Example: a client reconnects with session 8, so a late
                                // Disconnected for session 7 fails this comparison and the new
                                // connection is left alone.
                                if (mapp.ConnDescr.SessionId == sessionId2)
                                {
                                    SuspendApp(mapp, sessionId2);
                                    _connectedClients.Remove(mapp.ConnDescr.ClientId);
                                }
                                break;

                            case ActionType.Terminated:
                                var service = action.Info as PelredexService;
                                // Terminated carries either a service or an MApp. The cast to
                                // PelredexService tells the two apart.
                                if (service != null)
                                {
                                    Trace.LogWrite("Service terminated: " + service.Name);

                                    // A standalone service is restarted as a new instance under
                                    // the same AppId and name, but only if the old one ran longer
                                    // than 5 seconds. One that dies sooner is only logged, so a
                                    // service failing right at startup is not restarted again and
                                    // again.
                                    if (service.LibraryDescr == null)
                                    {
                                        if (DateTime.Now - service.LoadTime > new TimeSpan(0, 0, 5))
                                        {
                                            var type = service.GetType();
                                            var serv = Activator.CreateInstance(type) as PelredexService;
                                            serv.Name = service.Name;
                                            serv.AppId = service.AppId;
                                            _services[serv.AppId] = serv;

                                            serv.AppManager = this;
                                            serv.Start();
                                        }
                                        else
                                            Trace.LogWrite("Short reload: " + service.Name);
                                    }
                                    else
                                    {
                                        // A library-owned service is dropped from its library. The
                                        // library then recreates an instance with the same name
                                        // and parameters, under the same 5-second rule.
                                        service.LibraryDescr.RemoveInstance(service.Name);

                                        if (DateTime.Now - service.LoadTime > new TimeSpan(0, 0, 5))
                                            service.LibraryDescr.InstanceWithName(service.Name, _libraries, service.InternalParams);
                                    }
                                }
                                else
                                {
                                    var mapp2 = action.Info as MApp;
                                    // isCurrent is taken before RemoveApp. It decides both the
                                    // pipe teardown and the reset of the current-app fields with
                                    // the proxy notification.
                                    var isCurrent = mapp2.ConnDescr.CurrentApp == mapp2;
                                    if (isCurrent)
                                    {
                                        mapp2.ConnDescr.Pipe.Close();
                                        mapp2.ConnDescr.LastBuffer = null;
                                        _connectedClients.Remove(mapp2.ConnDescr.ClientId);
                                    }
                                    mapp2.ConnDescr.RemoveApp(mapp2.AppId);
                                    if (isCurrent)
                                    {
                                        mapp2.ConnDescr.CurrentApp = null;
                                        mapp2.ConnDescr.CurrentAppId = 0;

                                        _proxy.Disconnected(mapp2.ConnDescr.ClientId, mapp2.ConnDescr.SessionId);
                                    }
                                }
                                break;

                            case ActionType.RegisterLibrary:
                                var newLibDescr = action.Info as LibraryDescr;
                                newLibDescr.AppManager = this;
                                // The first library registered under a name wins; later
                                // registrations with that name are ignored, though they still get
                                // AppManager set.
                                if (!_libraries.ContainsKey(newLibDescr.Name))
                                {
                                    _libraries.Add(newLibDescr.Name, newLibDescr);
                                    Trace.LogWrite("Library \"" + newLibDescr.Name + "\" registered");
                                }
                                break;

                            case ActionType.LoadStaticLibrary:
                                var servType = action.Info as Type;
                                // A static library is started as a service under the next service
                                // id and is named after its assembly.
                                var library = Activator.CreateInstance(servType) as PelredexService;
                                _services.Add(_currentServiceId++, library);
                                library.Name = servType.Assembly.GetName().Name;
                                library.AppManager = this;
                                library.Start();
                                break;

                            case ActionType.RegisterInnerPort:
                                service = action.Info as PelredexService;
                                var port = (ushort)action.Num;

                                // A port is claimed only when no local service holds it and the
                                // proxy accepts it. The && means the proxy is never asked about a
                                // port that is already held. The service is told the outcome in
                                // both cases.
                                if (!_innerPorts.ContainsKey(port) && _proxy.RegisterPort(port))
                                {
                                    _innerPorts[port] = service;
                                    service.PortRegisterResult(port, PortRegistrationResult.Success);
                                }
                                else
                                    service.PortRegisterResult(port, PortRegistrationResult.Fail);
                                break;

                            case ActionType.CloseInnerPort:
                                port = (ushort)action.Num;

                                // The proxy is asked to close only the ports this manager
                                // registered.
                                if (_innerPorts.Remove(port))
                                    _proxy.ClosePort(port);
                                else
                                    Trace.LogWrite("Unexpected port closing: " + port);
                                break;

                            case ActionType.NewServiceConnection:
                                var nsPort = action.Info as NSPort;
                                port = (ushort)action.Num;

                                // Connections that arrive on a port with no registered service are
                                // ignored.
                                if (_innerPorts.TryGetValue(port, out service))
                                    service.NewTcpConnection(port, nsPort);
                                break;

                            case ActionType.SandboxTermination:
                                // Throwing is how the loop ends: TerminateException is caught
                                // silently and the finally block does the teardown.
                                throw new TerminateException();

                            case ActionType.AddGlobalApp:
                                uint appId = (uint)action.Num;
                                var appUid = action.Info as string;
                                // If the UID is already loaded, the extra id maps straight to its
                                // descriptor. Otherwise the request waits in _uidGlobalApp until
                                // DllLoaded sees that UID.
                                if (_uidApp.TryGetValue(appUid, out AppTypeDescr appDescr))
                                {
                                    _appTypes[appId] = appDescr;
                                    Trace.LogWrite("Register global app: " + appId);
                                }
                                else
                                {
                                    _uidGlobalApp[appUid] = appId;
                                    Trace.LogWrite("Cannot find app with UID \"" + action.Info + "\"");
                                }
                                break;
                        }
                    }

                    // This runs after each drain while Loaded is true, so the proxy may be told
                    // more than once.
                    if (Loaded) _proxy.SandboxStarted();

                    await Wait();
                }
            }
            catch (TerminateException) { }
            catch (Exception e)
            {
                Trace.LogWrite("Exception in App Manager: " + e);
                // Other exceptions are logged and rethrown, and the finally block still runs the
                // teardown.
                throw;
            }
            finally
            {
                // Teardown order: close the log, stop the loader, close the libraries, terminate
                // the services and release inner ports with the proxy. Then each client's pipe is
                // closed, its apps are terminated and it is reported as disconnected. The lease
                // sponsor is removed last.
                Trace.CloseLogFile();

                _loader.Terminate();

                _libraries.Values.ForEach(lib => lib.Close());
                _services.Values.ForEach(service => service.Terminate());
                _innerPorts.Keys.ForEach(port => _proxy.ClosePort(port));

                foreach (var conn in _clientConnections)
                {
                    if (conn.Value.Pipe != null)
                        conn.Value.Pipe.Close();
                    conn.Value.TerminateApps();
                    _proxy.Disconnected(conn.Key, conn.Value.SessionId);
                }

                Unregister();

                Trace.LogWrite("App manager terminated");
            }
        }


        /// <summary>
        /// Counterpart of the registration in Start: removes the shared sponsor from this object's
        /// lease.
        /// </summary>
        [SecuritySafeCritical]
        private void Unregister()
        {
            (GetLifetimeService() as ILease).Unregister(PelredexSponsor.SharedSponsor);
        }


        private void UpdateDirectory(uint appId)
        {
            foreach (var clientId in _connectedClients)
            {
                var connDescr = _clientConnections[clientId];
                var msg = PelredexBinaryMessage.GetInstance(PelredexBinaryMessage.Cadastre, connDescr.ClientId);
                msg.Down(CommandCode.KCmdUpdateDirectory);
                msg.Add32(0);
                msg.Add16((ushort)_appTypes.Count);
                foreach (var descr in _appTypes.Values)
                {
                    msg.Add16((ushort)descr.AppId);
                    msg.Add32(0); // version
                    msg.AddString(descr.AppName);
                }

                msg.FinalizeMessage();
                connDescr.Sender.SendBinaryMessage(msg);

                if (connDescr.CurrentAppId == appId) connDescr.CurrentApp.Terminate();
            }
        }


        /// <summary>
        /// Handles the login subsection an app has collected; the caption at offset 12 selects
        /// switch channel, logoff, logout or an unexpected code. On success, LoginData is replaced
        /// with an empty Buffer; on any exception, the client's pipe is closed instead.
        /// </summary>
        private void ProcessLoginData(MApp app)
        {
            var buffer = app.LoginData.Data;
            var len = app.LoginData.Length;

            try
            {
                var loginSection = PelredexParser.ParseCaption(buffer, loginSubsectionOffset, len);
                switch (loginSection.Code)
                {
                    case CommandCode.KCmdSwitchChannel:
                        uint newAppId;
                        // The id width follows from the bytes left after the 4-byte header. With
                        // len 18, exactly 2 remain, so a 16-bit id is read at 16; any other count
                        // reads 32 bits.
                        if (len - (loginSubsectionOffset + 4) == 2)
                            newAppId = PelredexParser.Get16(buffer, loginSubsectionOffset + 4, len);
                        else
                            newAppId = PelredexParser.Get32(buffer, loginSubsectionOffset + 4, len);

                        var connDescr = app.ConnDescr;
                        app.Suspend();
                        app.ConnDescr.CurrentApp = null;
                        app.ConnDescr.CurrentAppId = 0;

                        // Anything after the end of the caption's section is kept as the app's
                        // session data. For example, a section of length 10 in a 30-byte buffer
                        // ends at 22, leaving 8 bytes.
                        if ((int)((uint)loginSubsectionOffset + loginSection.Length) < len)
                            app.SessionData = PelredexParser.GetSessionData(buffer, loginSubsectionOffset + (int)loginSection.Length, len);

                        // Ids up to 256 go to the proxy only in a release sandbox, and ids above
                        // 256 only when no local app type has them. Such a switch is passed to the
                        // proxy and the pipe is closed while its stream is kept. Example: id 300
                        // with no local type goes to the proxy, while id 5 in a non-release
                        // sandbox goes to StartApp, which answers an unknown id with a termination
                        // message.
                        if ((newAppId <= 256 && _releaseSandbox) ||
                            (newAppId > 256 && !_appTypes.ContainsKey(newAppId)))
                        {
                            _proxy.Switch(connDescr.ClientId, newAppId);
                            connDescr.Pipe.CloseAndPersistStream();
                        }
                        else
                            StartApp(connDescr, newAppId);
                        break;

                    case CommandCode.KCmdLogoff:
                        // Logoff suspends the app, leaving it in the descriptor so StartApp can
                        // resume it on a reconnect, whereas logout below terminates it.
                        SuspendApp(app, app.ConnDescr.SessionId);

                        if ((int)((uint)loginSubsectionOffset + loginSection.Length) < len)
                            app.SessionData = PelredexParser.GetSessionData(buffer, loginSubsectionOffset + (int)loginSection.Length, len);

                        _connectedClients.Remove(app.ConnDescr.ClientId);
                        app.ConnDescr.Pipe.Close();
                        break;

                    case CommandCode.KCmdLogout:
                        app.Terminate();
                        app.ConnDescr.Pipe.Close();
                        app.ConnDescr.CurrentApp = null;
                        app.ConnDescr.CurrentAppId = 0;
                        _proxy.Disconnected(app.ConnDescr.ClientId, app.ConnDescr.SessionId);
                        break;

                    default:
                        Trace.LogWrite("(" + app.ConnDescr.ClientId + ") Unexpected login code: " + loginSection.Code);
                        app.Terminate();
                        break;
                }

                app.LoginData = new Buffer();
            }
            catch (Exception e)
            {
                Trace.LogWrite("Exception in process login data: " + e.ToString());
                app.ConnDescr.Pipe.Close();
            }
            finally
            {
                // Only 256-byte buffers are returned to StandardBufferPool, and this happens even
                // when handling threw; buffers of any other length are not returned.
                if (buffer.Length == 256)
                    PelredexParser.StandardBufferPool.ReturnBuffer(buffer);
            }
        }


        /// <summary>
        /// Resumes the client's existing instance of appId on the current pipe, or creates and
        /// starts a new one from _appTypes; both paths end by making it the client's current app.
        /// The failure paths return early. A failed construction closes the pipe, and an unknown id
        /// sends KCmdTerminate with IncorrectAppId and closes after sending.
        /// </summary>
        private void StartApp(ClientConnDescr descr, uint appId)
        {
            MExtendedThreadApp newApp = descr.GetApp(appId);

            if (newApp != null)
            {
                newApp.NSPipe = descr.Pipe;
                newApp.Resume();
            }
            else
            {
                if (_appTypes.TryGetValue(appId, out AppTypeDescr appDescr))
                {
                    // A throwing constructor is logged and treated like a type that is not an
                    // MExtendedThreadApp: newApp stays null.
                    try { newApp = Activator.CreateInstance(appDescr.AppClass) as MExtendedThreadApp; }
                    catch (Exception e) { Trace.LogWrite("Exception in app constructor: " + e.ToString()); }

                    if (newApp == null)
                    {
                        Trace.LogWrite("Cannot create a class: " + appDescr.AppClass + "; app id: " + appId);
                        descr.Pipe.Close();
                        return;
                    }

                    descr.AddApp(appId, newApp);
                    newApp.Name = appDescr.AppName;
                    newApp.NSPipe = descr.Pipe;
                    newApp.AppId = appId;
                    newApp.TerminatePeriod = appDescr.TerminatePeriod;
                    newApp.Start();
                }
                else
                {
                    var msg = PelredexBinaryMessage.GetInstance(PelredexBinaryMessage.Cadastre, descr.ClientId);
                    msg.Down(CommandCode.KCmdTerminate);
                    msg.Add8((byte)TerminationRequest.IncorrectAppId);
                    msg.FinalizeMessage();
                    descr.Sender.SendBinaryMessage(msg);
                    descr.Sender.CloseAfterSend();
                    Trace.LogWrite("Wrong app id: " + appId);
                    return;
                }
            }

            newApp.AppManager = this;
            descr.CurrentApp = newApp;
            descr.CurrentAppId = appId;
        }


        /// <summary>
        /// The session id is passed in rather than read from the descriptor; the Disconnected case
        /// passes the one it just matched.
        /// </summary>
        private void SuspendApp(MApp app, uint sessionId)
        {
            app.Suspend();
            app.ConnDescr.CurrentApp = null;
            app.ConnDescr.CurrentAppId = 0;
            _proxy.Disconnected(app.ConnDescr.ClientId, sessionId);
        }


        /// <summary>
        /// Every entry method goes through here. Set is called after the enqueue, so the action is
        /// already queued once the Wait in Main's loop returns.
        /// </summary>
        private void AddAction(Action action)
        {
            _actionQueue.Enqueue(action);
            Set();
        }
    }
}
