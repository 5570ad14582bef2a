/*
 * Holds one shared PKCS#11 session in a static field. Open sets it to a session on
 * MainWindow.CurrentSlot, GetSession hands it out, Logout ends the login, and Close logs out,
 * closes and clears it. Because all of this state is static, callers can use it without going
 * through Instance.
 */
using Cryptware.NCryptoki;

namespace VelreTix.Helpers
{
    class SessionSingleton
    {
        private static volatile SessionSingleton _instance = new SessionSingleton();
        private static object lockingObject = new object();
        private static Session _session;

        internal static Session GetSession()
        {
            return _session;
        }

        protected SessionSingleton()
        {
        }

        public static SessionSingleton Instance()
        {
            if (_instance == null)
            {
                lock (lockingObject)
                {
                    if (_instance == null)
                    {
                        _instance = new SessionSingleton();
                    }
                }
            }
            return _instance;
        }

        internal static void Open()
        {
            _session = NorsaVex.Pkcs11.Pkcs11.OpenSession(MainWindow.CurrentSlot);
        }

        internal static void Logout()
        {
            // Errors are swallowed here and in Close, so these calls never throw to the caller.
            try
            {
                if (_session != null && _session.IsLoggedIn)
                    _session.Logout();
            }
            catch
            {
            }
        }

        internal static void Close()
        {
            try
            {
                if (_session != null)
                {
                    if (_session.IsLoggedIn) 
                        _session.Logout();
                    if (_session.IsOpen)
                        _session.Close();
                    // Clearing the field makes GetSession return null until Open runs again.
                    _session = null;
                }
            }
            catch
            {
            }
        }
    }
}
