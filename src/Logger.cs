/*
 * Wraps one BepInEx log source and prefixes each message with the calling file's name and line,
 * which the compiler fills in through the caller-info attributes. Init must run before any log
 * call, since every method uses _logSource.
 */
using System.Runtime.CompilerServices;
using BepInEx.Logging;
using MonoMod.Cil;

namespace SimplifiedBuffIcons {
    public static class Logger {
        private static ManualLogSource _logSource;
        
        internal static void Init(ManualLogSource logSource) {
            _logSource = logSource;
        }
        
        /// <summary>
        /// Only the file name is kept from the full caller path, giving a prefix such as
        /// "[Hooks.cs:42] " before the data.
        /// </summary>
        private static string Format(object data, string file, int line) {
            var filename = System.IO.Path.GetFileName(file);
            return $"[{filename}:{line}] {data}";
        }
        
        internal static void Debug(object data, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) => _logSource.LogDebug(Format(data, file, line));
        internal static void Error(object data, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) => _logSource.LogError(Format(data, file, line));
        internal static void Fatal(object data, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) => _logSource.LogFatal(Format(data, file, line));
        internal static void Info(object data, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) => _logSource.LogInfo(Format(data, file, line));
        internal static void Message(object data, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) => _logSource.LogMessage(Format(data, file, line));
        internal static void Warning(object data, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) => _logSource.LogWarning(Format(data, file, line));

        /// <summary>
        /// Adds the patched method's full name from the IL cursor and a fixed failure suffix to the
        /// message.
        /// </summary>
        internal static void ILError(ILCursor cursor, object data, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) => _logSource.LogError(Format($"{cursor.Method.FullName}: {data} failed :(", file, line));
    }
}
