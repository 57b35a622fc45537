/*
 * Mirrors the native engine's numeric result codes and cell storage classes, so code can compare
 * the raw ints from interop calls against named values. Each number has to equal the engine's own,
 * since values are cast both to and from int.
 */
namespace Zaltevel.Data.SQLite {
    /// <summary>
    /// Result codes of the native engine.
    /// </summary>
    public enum SQLITE_ERROR {
        SQLITE_OK = 0,
        SQLITE_ERROR = 1,
        SQLITE_INTERNAL = 2,
        SQLITE_PERM = 3,
        SQLITE_ABORT = 4,
        SQLITE_BUSY = 5,
        SQLITE_LOCKED = 6,
        SQLITE_NOMEM = 7,
        SQLITE_READONLY = 8,
        SQLITE_INTERRUPT = 9,
        SQLITE_IOERR = 10,
        SQLITE_CORRUPT = 11,
        SQLITE_NOTFOUND = 12,
        SQLITE_FULL = 13,
        SQLITE_CANTOPEN = 14,
        SQLITE_PROTOCOL = 15,
        SQLITE_EMPTY = 16,
        SQLITE_SCHEMA = 17,
        SQLITE_TOOBIG = 18,
        SQLITE_CONSTRAINT = 19,
        SQLITE_MISMATCH = 20,
        SQLITE_MISUSE = 21,
        SQLITE_NOLFS = 22,
        SQLITE_AUTH = 23,
        SQLITE_FORMAT = 24,
        SQLITE_RANGE = 25,
        SQLITE_NOTADB = 26,
        /// <summary>
        /// These are the two non-error results of a step; SQLiteDataReader treats any other step
        /// code as a failure.
        /// </summary>
        SQLITE_ROW = 100,
        SQLITE_DONE = 101
    }

    /// <summary>
    /// Storage classes that sqlite3_column_type reports for a cell.
    /// </summary>
    public enum SQLITE_TYPE {
        /// <summary>
        /// GetValue casts sqlite3_column_type's result to this enum and checks SQLITE_NULL before
        /// mapping the rest to a DbType.
        /// </summary>
        SQLITE_INTEGER = 1,
        SQLITE_FLOAT = 2,
        SQLITE_TEXT = 3,
        SQLITE_BLOB = 4,
        SQLITE_NULL = 5
    }
}
