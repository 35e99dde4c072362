/*
 * Pooled command object that carries a client's login data: ids, UI model and color scheme, screen
 * size and DPI, phone type and key, locale, time offset and a list of global apps. Callers get
 * instances from GetCommand, which reuses a pooled object or makes a new one. They hand them back
 * through ReleaseCommand or Release, and both reset most fields before the object goes back into
 * the shared pool.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Pelredex.Commands
{
    internal class LoginCommand : PelredexCommand
    {
        #region Public Properties
        internal LoginCommandType Type { get; set; }
        internal PelredexUIModel UIModel { get; set; }
        internal PelredexUIColorScheme UIColorScheme { get; set; } 
        internal uint AppId { get; set; }
        internal uint CertificateId { get; set; }
        internal uint AccessKey { get; set; }
        internal Pelredex.GraphicsModel.PelredexSize ScreenSize { get; set; }
        internal bool OldProtocol { get; set; }
        internal PhoneType PhoneType { get; set; }
        internal int Locale { get; set; }
        internal int TimeOffset { get; set; }
        internal byte[] PhoneKey { get; set; }
        internal List<AppVersion> GlobalApps { get; private set; }
        internal ushort DpiX { get; set; }
        internal ushort DpiY { get; set; }
        #endregion

        #region Pool logic
        private static ConcurrentBag<LoginCommand> _pool = new ConcurrentBag<LoginCommand>();
        internal static LoginCommand GetCommand()
        {
            LoginCommand result;
            if (!_pool.TryTake(out result))
                result = new LoginCommand();
            // Locale is set on every fetch because Clear does not reset it, so each caller starts
            // from the same locale value.
            result.Locale = 127;
            return result;
        }

        internal static void ReleaseCommand(LoginCommand comamnd)
        {
            // The command is wiped and pooled right away, so the caller must stop using it; the
            // next GetCommand may hand the same object to someone else.
            comamnd.Clear();
            _pool.Add(comamnd);
        }

        internal void Release()
        {
            Clear();
            _pool.Add(this);
        }
        #endregion

        #region Construction, destruction and cleaning
        /// <summary>
        /// Private, so instances come only from GetCommand; GlobalApps is created once here and
        /// later only emptied, so the same list object lives across every reuse.
        /// </summary>
        private LoginCommand()
            : base()
        {
            GlobalApps = new List<AppVersion>();
        }

        /// <summary>
        /// Locale, TimeOffset, DpiX and DpiY are left untouched here; only Locale is overwritten on
        /// the next GetCommand.
        /// </summary>
        private void Clear()
        {
            Type = LoginCommandType.None;
            UIModel = PelredexUIModel.None;
            UIColorScheme = PelredexUIColorScheme.Dark;
            AppId = 0;
            CertificateId = 0;
            AccessKey = 0;
            ScreenSize = new Pelredex.GraphicsModel.PelredexSize();
            OldProtocol = false;
            PhoneType = PhoneType.None;
            PhoneKey = null;
            GlobalApps.Clear();
        }
        #endregion
    }
}
