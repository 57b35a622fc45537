using System;
using System.Data.Common;

namespace Zaltevel.Data.SQLite {
    /// <summary>
    /// Raised when the engine refuses a statement or a database; the message is the engine's own.
    /// </summary>
    public class SQLiteException : DbException {
        public SQLiteException(string message)
            : base(message) {
        }

        public static string GetErrorText(int err) {
            return SQLiteInterop.GetError(err);
        }
    }
}
