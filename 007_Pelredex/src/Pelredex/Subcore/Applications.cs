/*
 * Hosts apps and library services for connected clients. A loader thread scans the App and Library
 * directories, registers library service types with the AppManager and reports loadable app types
 * to it. It handles load requests that other threads queue. Library descriptors create named
 * service instances, starting the services named by their ServiceAttributes before the dependent
 * one. Each client connection gets a pooled descriptor holding its apps and a BinaryMessageSender
 * thread; ApplicationApi feeds an app's outgoing messages to that sender. PelredexTimer reports
 * each expiry to its app and keeps re-arming while any callback returns true.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using Pelredex.Graphics;
using System.Threading.Tasks;

namespace Pelredex.Subcore
{
    /// <summary>
    /// Describes one registered library service type and owns the service instances created from
    /// it, keyed by instance name.
    /// </summary>
    internal class LibraryDescr
    {
        /// <summary>
        /// Read once in the constructor; each attribute names another registered library whose
        /// instance is created as a dependency of every instance of this type.
        /// </summary>
        private IEnumerable<InterfaceAPI.ServiceAttribute> _serviceAttributes;
        /// <summary>
        /// Instance name to running service; a name already present makes InstanceWithName return
        /// at once, so a repeated request starts nothing twice.
        /// </summary>
        private Dictionary<string, PelredexService> _instances = new Dictionary<string, PelredexService>();
        internal AppManager AppManager { get; set; }
        internal LibraryDescr(string name, Type type)
        {
            Name = name;
            Type = type;
            _serviceAttributes = type.GetCustomAttributes<InterfaceAPI.ServiceAttribute>();
        }
        internal Type Type { get; private set; }
        internal string Name { get; private set; }
        /// <summary>
        /// Dependencies are created first, each under name + "." + attribute Name with the
        /// attribute's Params. For example, instance "chat" with a dependency attribute named "db"
        /// creates "chat.db" before "chat" itself. Attributes whose Assembly is not a key of
        /// libraries are skipped.
        /// </summary>
        internal void InstanceWithName(string name, Dictionary<string, LibraryDescr> libraries, object[] parameters)
        {
            if (_instances.ContainsKey(name)) return;
            if (_serviceAttributes != null)
            {
                foreach (var attr in _serviceAttributes)
                {
                    LibraryDescr libdescr;
                    if (libraries.TryGetValue(attr.Assembly, out libdescr))
                    {
                        // The dotted name ties the dependency to this instance, so two instances
                        // of this type each get their own dependency instance.
                        libdescr.InstanceWithName(name + "." + attr.Name, libraries, attr.Params);
                    }
                }
            }
            // The type needs a constructor taking the instance name; a type that is not a
            // PelredexService gives null here.
            var inst = Activator.CreateInstance(Type, new object[] { name }) as PelredexService;
            inst.Name = name;
            inst.InternalParams = parameters;
            inst.AppManager = AppManager;
            inst.LibraryDescr = this;
            _instances.Add(name, inst);
            inst.Start();
        }
        /// <summary>
        /// Only forgets the instance; it does not terminate it.
        /// </summary>
        internal void RemoveInstance(string name)
        {
            _instances.Remove(name);
        }
        /// <summary>
        /// Terminates every instance and then empties the map, so a later InstanceWithName with the
        /// same name creates a fresh instance.
        /// </summary>
        internal void Close()
        {
            _instances.Values.ForEach(lib => lib.Terminate());
            _instances.Clear();
        }
    }
    /// <summary>
    /// Background thread that writes messages to one pipe. Important messages queue in order;
    /// unimportant ones keep only the newest, and a replaced one is released at once.
    /// </summary>
    internal class BinaryMessageSender : SoftThread
    {
        private ConcurrentQueue<PelredexBinaryMessage> _binaryMessageQueue = new ConcurrentQueue<PelredexBinaryMessage>();
        private NSPipe _pipe;
        private bool _run = true;
        private bool _close = false;
        /// <summary>
        /// At most one pending unimportant message, swapped atomically between producers and the
        /// send loop.
        /// </summary>
        private PelredexBinaryMessage _unimportantMessage = null;
        /// <summary>
        /// Exponential moving average of bytes per second over completed sends.
        /// </summary>
        internal double ApproxSpeed { get; private set; }
        internal uint ClientId { get; set; }
        internal BinaryMessageSender(NSPipe pipe)
        {
            _pipe = pipe;
        }
        /// <summary>
        /// Each pass drains the important queue, then sends the pending unimportant message if any.
        /// When the close flag is seen, the pass sleeps, leaves the loop and closes the pipe;
        /// otherwise it waits until Set wakes it.
        /// </summary>
        internal override async Task Main()
        {
            PelredexBinaryMessage msg, um;
            while (_run)
            {
                while (_run && _binaryMessageQueue.TryDequeue(out msg))
                {
                    await Send(msg);
                }
                // Exchanging with null takes ownership, so a concurrent SendBinaryMessage either
                // replaces the message before this point (and releases it) or stores a new one
                // after it.
                um = Interlocked.Exchange(ref _unimportantMessage, null);
                if (_run && um != null)
                {
                    await Send(um);
                }
                if (_close)
                {
                    await Sleep(10000);
                    break;
                }
                else
                {
                    await Wait();
                }
            }
            // Stop alone ends the loop without closing the pipe; only CloseAfterSend leads here
            // with the flag set.
            if (_close) _pipe.Close();
        }
        /// <summary>
        /// Times one pipe write and folds its rate into ApproxSpeed with weight 0.1. For example,
        /// 1000 bytes in 0.01 s gives 100000 B/s, so an average of 50000 becomes 50000*0.9 +
        /// 100000*0.1 = 55000. A failed write closes the pipe and returns before the message is
        /// released.
        /// </summary>
        private async Task Send(PelredexBinaryMessage msg)
        {
            DateTime currTime, prevTime;
            double speed;

            prevTime = DateTime.Now;
            if (!await _pipe.Send(msg.Buffer, 0, msg.CommandSize))
            {
                _pipe.Close();
                return;
            }
            currTime = DateTime.Now;
            speed = msg.CommandSize / (currTime - prevTime).TotalSeconds;
            // A zero elapsed time makes the rate infinite, or NaN for zero bytes; IsFinite keeps
            // such values out of the average.
            if (speed.IsFinite()) ApproxSpeed = ApproxSpeed * 0.9 + speed * 0.1;
            Trace.LogWrite("(" + ClientId.ToString() + ") Sent: " + msg.CommandSize.ToString() + "; Speed: " + ApproxSpeed.ToString("F0") + " B/s");
            msg.Realese();
        }
        /// <summary>
        /// Clears the run flag and wakes the loop; a send already awaiting completes first.
        /// </summary>
        internal void Stop()
        {
            _run = false;
            Set();
        }
        internal void CloseAfterSend()
        {
            _close = true;
            Set();
        }
        /// <summary>
        /// The sender takes ownership of msg: it is released after being sent, or when a newer
        /// unimportant message replaces it.
        /// </summary>
        internal void SendBinaryMessage(PelredexBinaryMessage msg)
        {
            if (msg.Important)
            {
                _binaryMessageQueue.Enqueue(msg);
                Set();
            }
            else
            {
                // The replaced message will never be sent, so it is released here.
                var old = Interlocked.Exchange(ref _unimportantMessage, msg);
                if (old != null) old.Realese();
                Set();
            }
        }
    }
    /// <summary>
    /// Pooled per-client connection state: the client's apps by id, its identity and the sender
    /// bound to its pipe. Instances come from GetDescr and return to the pool through Release.
    /// </summary>
    sealed class ClientConnDescr
    {
        /// <summary>
        /// Number of descriptors created at type initialisation and each time GetDescr finds the
        /// pool empty.
        /// </summary>
        private const int INCREASE_SIZE = 8;
        private static System.Collections.Concurrent.ConcurrentBag<ClientConnDescr> _descriptors;
        static ClientConnDescr()
        {
            _descriptors = new System.Collections.Concurrent.ConcurrentBag<ClientConnDescr>();
            for (int i = 0; i < INCREASE_SIZE; i++)
            {
                _descriptors.Add(new ClientConnDescr());
            }
        }
        /// <summary>
        /// Takes a pooled descriptor. On an empty pool it adds INCREASE_SIZE new ones and returns a
        /// further new one, not one taken from the pool.
        /// </summary>
        internal static ClientConnDescr GetDescr()
        {
            ClientConnDescr descr;
            if (_descriptors.TryTake(out descr))
            {
                return descr;
            }
            for (int i = 0; i < INCREASE_SIZE; i++)
            {
                _descriptors.Add(new ClientConnDescr());
            }
            return new ClientConnDescr();
        }

        private Dictionary<uint, MExtendedThreadApp> _clientApps = new Dictionary<uint, MExtendedThreadApp>();
        private NSPipe _pipe;

        /// <summary>
        /// Private so descriptors are only made by the pool code in this class.
        /// </summary>
        private ClientConnDescr()
        {
        }
        /// <summary>
        /// Setting Pipe to null stops the previous sender and creates and starts a new
        /// BinaryMessageSender on a null pipe.
        /// </summary>
        internal void Release()
        {
            // Every property is reset before the descriptor goes back to the pool, so the next
            // GetDescr caller starts from defaults.
            _clientApps.Clear();
            HasLocalAccess = false;
            ClientInfo = default(ClientInfo);
            CurrentApp = null;
            CurrentAppId = 0;
            ClientId = 0;
            SessionId = 0;
            LastBuffer = null;
            Pipe = null;
            // Added to the pool only after the reset, so another thread taking it sees the cleared
            // state.
            _descriptors.Add(this);
        }
        internal ClientInfo ClientInfo { get; set; }
        internal MExtendedThreadApp CurrentApp { get; set; }
        internal uint CurrentAppId { get; set; }
        internal uint ClientId { get; set; }
        internal uint SessionId { get; set; }
        /// <summary>
        /// Every assignment replaces the sender: the old one is stopped, not closed, and the new
        /// one copies ClientId at this moment. ClientId therefore has to be set before Pipe for the
        /// sender's log lines to carry it.
        /// </summary>
        internal NSPipe Pipe
        {
            get
            {
                return _pipe;
            }
            set
            {
                _pipe = value;
                Sender?.Stop();
                Sender = new BinaryMessageSender(_pipe);
                Sender.ClientId = ClientId;
                Sender.Start();
            }
        }
        internal MExtendedThreadApp GetApp(uint appId)
        {
            MExtendedThreadApp app;
            _clientApps.TryGetValue(appId, out app);
            return app;
        }
        /// <summary>
        /// Overwrites any app already under appId and points the app back at this descriptor.
        /// </summary>
        internal void AddApp(uint appId, MExtendedThreadApp app)
        {
            if (app == null) throw new ArgumentNullException("App object cannot be null");
            _clientApps[appId] = app;
            app.ConnDescr = this;
        }
        internal void RemoveApp(uint appId)
        {
            _clientApps.Remove(appId);
        }
        /// <summary>
        /// Terminates the apps but leaves them in the map; RemoveApp or Release clears it.
        /// </summary>
        internal void TerminateApps()
        {
            foreach (var app in _clientApps.Values)
            {
                app.Terminate();
            }
        }
        internal bool HasLocalAccess { get; set; }
        internal Buffer? LastBuffer { get; set; }
        internal BinaryMessageSender Sender { get; private set; }
    }
    /// <summary>
    /// Soft thread that owns assembly loading. Other threads only queue actions, which Main handles
    /// one at a time, so _assemblies and _uids are touched only by the loader thread.
    /// </summary>
    internal class Loader : SoftThread
    {
        private enum ActionType
        {
            LoadDll,
            UnloadDll,
            Changed,
            Renamed,
            Termination
        }
        private struct Action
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
        private struct AssemblyDescr
        {
            internal readonly Type AppClass;
            internal readonly string UID;
            internal readonly System.Reflection.Assembly Assembly;
            internal AssemblyDescr(Type appClass, string uid, System.Reflection.Assembly assembly)
            {
                AppClass = appClass;
                UID = uid;
                Assembly = assembly;
            }
        }
        private ConcurrentQueue<Action> _actionQueue = new ConcurrentQueue<Action>();
        private Dictionary<string, AssemblyDescr> _assemblies = new Dictionary<string, AssemblyDescr>();
        /// <summary>
        /// UIDs of loaded app assemblies; a later dll carrying a UID already here is rejected.
        /// </summary>
        private HashSet<string> _uids = new HashSet<string>();
        internal AppManager AppManager { get; set; }
        public Loader()
        {
        }
        internal void LoadDll(string name)
        {
            AddAction(new Action(ActionType.LoadDll, name));
        }
        internal void UnloadDll(string name)
        {
            AddAction(new Action(ActionType.UnloadDll, name));
        }
        internal void Renamed(string oldName, string newName)
        {
            AddAction(new Action(ActionType.UnloadDll, new Tuple<string, string>(oldName, newName)));
        }
        internal void Terminate()
        {
            AddAction(new Action(ActionType.Termination));
        }
        /// <summary>
        /// Enqueue before Set, so the woken loop finds the action.
        /// </summary>
        private void AddAction(Action action)
        {
            _actionQueue.Enqueue(action);
            Set();
        }
        /// <summary>
        /// Registers the resolve hook and queues every App dll, then loads Library dlls directly.
        /// It then handles queued actions until a Termination action arrives.
        /// </summary>
        internal override async Task Main()
        {
            Trace.LogWrite("*** Loader started ***");
            // Mono looks for the references of a shadow-copied dll beside its copy only; they
            // are taken from App and Library, as .NET takes them beside the original.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                new[] { PelredexEnvironment.AppDirectory, PelredexEnvironment.LibraryDirectory }.
                    Select(dir => System.IO.Path.Combine(dir, new AssemblyName(args.Name).Name + ".dll")).
                    Where(System.IO.File.Exists).Select(System.Reflection.Assembly.LoadFrom).FirstOrDefault();
            var files = System.IO.Directory.EnumerateFiles(PelredexEnvironment.AppDirectory, "*.dll");
            // App dlls are only queued here and load in the action loop below, after the library
            // scan has run.
            files.ForEach(file => AddAction(new Action(ActionType.LoadDll, file)));
            files = System.IO.Directory.EnumerateFiles(PelredexEnvironment.LibraryDirectory, "*.dll");
            foreach (var file in files)
            {
                Type main = null;
                try
                {
                    var assembly = System.Reflection.Assembly.LoadFrom(file);
                    // Only the first PelredexService subclass of each library assembly is
                    // considered.
                    main = assembly.GetTypes().
                        Where(t => t.IsSubclassOf(typeof(PelredexService))).
                        FirstOrDefault();
                }
                catch (Exception)
                {
                    Trace.LogWrite("Exception while loading " + file);
                }
                // A service library needs LibraryAttribute and a constructor taking a string, the
                // instance name LibraryDescr passes. Failing that, StaticLibraryAttribute with a
                // parameterless constructor makes it a static library.
                if (main != null)
                {
                    var libAttr = main.GetCustomAttribute<InterfaceAPI.LibraryAttribute>();
                    if (libAttr != null)
                    {
                        if (main.GetConstructor(new Type[] { typeof(string) }) != null)
                        {
                            Trace.LogWrite("Library loaded: " + libAttr.Name);
                            AppManager.RegisterLibrary(libAttr.Name, main);
                            continue;
                        }
                    }
                    var staticLibAttr = main.GetCustomAttribute<InterfaceAPI.StaticLibraryAttribute>();
                    if (staticLibAttr != null && main.GetConstructor(new Type[] { }) != null)
                    {
                        // The logged name is the part after the last backslash; a path without one
                        // is logged whole.
                        Trace.LogWrite("Static library loaded: " + file.Substring(file.LastIndexOf('\\') + 1));
                        AppManager.LoadStaticLibrary(main);
                    }
                }
            }
            try
            {
                while (true)
                {
                    while (_actionQueue.TryDequeue(out var action))
                    {
                        switch (action.Type)
                        {
                            case ActionType.LoadDll:
                                var path = action.Info as string;
                                var name = path.Substring(path.LastIndexOf('\\') + 1);
                                Trace.LogWrite("Trying load dll: " + name);
                                System.Reflection.Assembly assembly = null;
                                Type mainClass = null;
                                try
                                {
                                    assembly = System.Reflection.Assembly.LoadFrom(path);
                                    // The app class is the first non-abstract MApp subclass with a
                                    // parameterless constructor; an assembly without one is
                                    // skipped silently.
                                    mainClass = assembly.GetTypes().
                                        Where(t => t.IsSubclassOf(typeof(MApp)) && t.GetConstructor(new Type[] { }) != null && !t.IsAbstract).
                                        FirstOrDefault();
                                }
                                catch (Exception e)
                                {
                                    Trace.LogWrite("Unable load: " + name);
                                    Trace.LogWrite("Exception: " + e.ToString());
                                    // This break leaves only the switch; the remaining queued
                                    // actions still run.
                                    break;
                                }
                                if (mainClass != null)
                                {
                                    var pelredexUidAttr = assembly.GetCustomAttribute<Attributes.PelredexUIDAttribute>();
                                    if (pelredexUidAttr != null)
                                    {
                                        if (_uids.Contains(pelredexUidAttr.UID))
                                        {
                                            Trace.LogWrite("Dll with such UID already exists: " + pelredexUidAttr.UID);
                                            break;
                                        }
                                        // The UID is recorded only after the duplicate check
                                        // passes, so a rejected dll leaves the set unchanged.
                                        _uids.Add(pelredexUidAttr.UID);
                                        AssemblyDescr descr = new AssemblyDescr(mainClass, pelredexUidAttr.UID, assembly);
                                        _assemblies.Add(path, descr);
                                        Trace.LogWrite("Dll loaded: " + name);
                                        AppManager.DllLoaded(new AppTypeDescr() { AppClass = descr.AppClass, UID = descr.UID });
                                    }
                                    else
                                    {
                                        Trace.LogWrite("UID does not exist");
                                    }
                                }
                                break;
                            case ActionType.Termination:
                                // Thrown to leave both loops at once; the catch below swallows it
                                // and Main ends.
                                throw new TerminateException();
                            case ActionType.UnloadDll:
                                break;
                            case ActionType.Renamed:
                                break;
                            default:
                                Trace.LogWrite("File action: " + action.Type.ToString());
                                break;
                        }
                    }
                    // Set after every drain of the queue, the first time after the App dlls queued
                    // at startup have been tried.
                    AppManager.Loaded = true;
                    await Wait();
                }
            }
            catch (TerminateException)
            {
            }
            finally
            {
            }
        }
    }
    internal class AppTypeDescr
    {
        internal uint AppId { get; set; }
        internal string UID { get; set; }
        internal string AppName { get; set; }
        internal Type AppClass { get; set; }
        internal TimeSpan TerminatePeriod { get; set; }
    }
    public class TerminateException : Exception
    {
        public TerminateException()
        {
        }
    }
    /// <summary>
    /// One-shot timer that re-runs a list of callbacks for an app at a fixed period while any of
    /// them keeps returning true.
    /// </summary>
    internal class PelredexTimer
    {
        
        private System.Threading.Timer _timer;
        private MApp _app;
        private List<Func<bool>> _callbacks;
        private long _mills;

        private PelredexTimer()
        {
        }
        internal static PelredexTimer Schedule(MApp app, long mills, Func<bool>[] callbacks)
        {
            var res = new PelredexTimer();
            res._app = app;
            res._callbacks = callbacks.ToList();
            res._mills = mills;
            // Created disarmed and armed afterwards, so _timer is assigned before CallBack can run
            // and use it.
            res._timer = new System.Threading.Timer(res.CallBack, null, System.Threading.Timeout.Infinite, -1);
            res._timer.Change(mills, -1);
            return res;
        }
        private void CallBack(Object obj)
        {
            // Disarms the timer so no further expiry fires until Reschedule re-arms it.
            _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            _app.Timer(this);
        }
        /// <summary>
        /// Runs every callback once and drops those returning false. For example, three callbacks
        /// with one returning false re-arm the timer with two; if all return false the timer is
        /// disposed and never fires again.
        /// </summary>
        internal void Reschedule()
        {
            _callbacks.RemoveAll(f => !f());
            if (_callbacks.Count != 0)
            {
                _timer.Change(_mills, System.Threading.Timeout.Infinite);
            }
            else
            {
                _timer.Dispose();
            }
        }
    }
    /// <summary>
    /// Per-connection handle through which an app sends messages and reads client info.
    /// </summary>
    internal class ApplicationApi
    {
        private ClientConnDescr _descr;
        private bool _suspended;

        /// <summary>
        /// Cleared on every SendMessage call, including calls made while suspended.
        /// </summary>
        internal bool Ping { get; set; }
        internal ApplicationApi(ClientConnDescr descr)
        {
            _descr = descr;
        }
        /// <summary>
        /// While suspended, messages are released and dropped, not held, so nothing from that
        /// period is sent after Resume.
        /// </summary>
        internal void SendMessage(PelredexBinaryMessage message)
        {
            Ping = false;
            if (_suspended)
            {
                message.Realese();
                return;
            }
            // Sender is read at each call, so after a Pipe change messages go to the new sender.
            _descr.Sender.SendBinaryMessage(message);
        }
        internal ClientInfo Info { get { return _descr.ClientInfo; } }
        internal void Suspend()
        {
            _suspended = true;
        }
        internal void Resume()
        {
            _suspended = false;
        }
    }
}
