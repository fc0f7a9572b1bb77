/*
 * Provides a process-wide logging hook. InitDebugLogger creates one instance under a lock and
 * attaches only the first handler, ignoring later calls. Log forwards messages to that handler and
 * does nothing before initialisation.
 */
namespace RenneVel {
    public delegate void DebugLoggerEventHandler(object sender, string message);

    public class DebugLogger {
        static DebugLogger singleton = null;
        private static readonly object oSyncLock = new object();

        public static void InitDebugLogger(DebugLoggerEventHandler _logMessage) {
            lock (oSyncLock) {
                if (singleton == null) {
                    singleton = new DebugLogger();
                    singleton.LogMessage += _logMessage;
                }
            }
        }

        public static void Log(string message) {
            if (singleton != null && singleton.LogMessage != null) { singleton.LogMessage(singleton, message); }
        }

        public DebugLogger() { }
        public event DebugLoggerEventHandler LogMessage;
    }
}
