/*
 * Runs an overridden asynchronous Main once and offers a one-shot signal between threads. Start
 * launches Run, which awaits Main and then starts _terminatedTask so that Join can finish. Set
 * releases one pending Wait or HardWait, and each wait then arms a fresh unstarted task for the
 * next round.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Pelredex.Subcore
{
    public abstract class SoftThread : MarshalByRefObject
    {
        /// <summary>
        /// Set to 1 by the first Start; any later Start throws.
        /// </summary>
        private int _running;

        private int _waiting;

        abstract internal Task Main();

        static internal Action NothingAction = Nothing;

        /// <summary>
        /// Unstarted task that the waits block on; Set starts it and nulls the field, so a Set that
        /// comes before a Wait lets that Wait return at once.
        /// </summary>
        private Task _waitTask = new Task(NothingAction);

        private Task _terminatedTask = new Task(NothingAction);

        private CancellationTokenSource _cancel = new CancellationTokenSource();

        internal SoftThread() { }

        public static async Task Sleep(int mills)
        {
            await Task.Delay(mills);
        }

        internal void Start()
        {
            if (Interlocked.Exchange(ref _running, 1) == 1)
                throw new SoftThreadException("Already running");
            var token = new CancellationTokenSource();

            // Run is async void, so the task returned by StartNew ends at Main's first await;
            // completion is seen only through Join.
            Task.Factory.StartNew(Run, token.Token);
        }

        internal void Abort()
        {
            _cancel.Cancel();
        }

        internal async Task Join()
        {
            await _terminatedTask;
        }

        /// <summary>
        /// async void, so any exception thrown from Main is caught here, and _terminatedTask is
        /// always started.
        /// </summary>
        async void Run()
        {
            try
            {
                await Main();
            }
            catch (Exception) { }
            _terminatedTask.Start();
            return;
        }

        /// <summary>
        /// _waiting admits one waiter at a time; a second concurrent Wait or HardWait throws.
        /// </summary>
        internal async Task Wait()
        {
            if (Interlocked.Exchange(ref _waiting, 1) == 1)
                throw new SoftThreadException("Multiple wait");

            var t = _waitTask;
            if (t != null)
                await t;
            _waitTask = new Task(NothingAction);
            _waiting = 0;
        }

        internal void HardWait()
        {
            if (Interlocked.Exchange(ref _waiting, 1) == 1)
                throw new SoftThreadException("Multiple wait");

            var t = _waitTask;
            if (t != null)
                t.Wait();
            _waitTask = new Task(NothingAction);
            _waiting = 0;
        }


        internal void Set()
        {
            // Exchange ensures that only one of several racing Set calls starts the task; the rest
            // see null and do nothing until a wait re-arms it.
            var t = Interlocked.Exchange(ref _waitTask, null);
            if (t != null)
                t.Start();
        }

        static void Nothing() { }
    }
}
