using System;
using System.Data;
using System.Data.Common;

namespace Zaltevel.Data.SQLite {
    /// <summary>
    /// Connection to one database file in this process. The connection string is the file's
    /// path, and Open creates the file when it does not exist.
    /// </summary>
    public class SQLiteConnection : DbConnection {
        private string _connStr = "";
        private IntPtr _db = IntPtr.Zero;
        private ConnectionState _state = ConnectionState.Closed;

        public SQLiteConnection() {
        }

        internal IntPtr Handle {
            get { return _db; }
        }

        /// <summary>
        /// The engine's message for the last call on this connection.
        /// </summary>
        internal string ErrorMessage {
            get { return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(SQLiteInterop.sqlite3_errmsg(_db)); }
        }

        public override string ConnectionString {
            get { return _connStr; }
            set { _connStr = value; }
        }

        /// <summary>
        /// A file the engine cannot open leaves the connection closed; callers check State.
        /// </summary>
        public override void Open() {
            int ret = SQLiteInterop.sqlite3_open(_connStr, ref _db);
            if (ret != (int)SQLITE_ERROR.SQLITE_OK) {
                SQLiteInterop.sqlite3_close(_db);
                _db = IntPtr.Zero;
                return;
            }
            _state = ConnectionState.Open;
        }

        public override void Close() {
            if (_state == ConnectionState.Open) {
                SQLiteInterop.sqlite3_close(_db);
                _db = IntPtr.Zero;
            }
            _state = ConnectionState.Closed;
        }

        public override ConnectionState State {
            get { return _state; }
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) {
            throw new NotSupportedException();
        }

        public override void ChangeDatabase(string databaseName) {
            throw new NotSupportedException();
        }

        protected override DbCommand CreateDbCommand() {
            throw new NotSupportedException();
        }

        public override string Database {
            get { throw new NotSupportedException(); }
        }

        public override string DataSource {
            get { throw new NotSupportedException(); }
        }

        public override string ServerVersion {
            get { throw new NotSupportedException(); }
        }
    }
}
