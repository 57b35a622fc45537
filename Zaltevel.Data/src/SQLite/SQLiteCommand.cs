/*
 * Runs SQL directly on the native engine through a SQLiteConnection's handle. ExecuteNonQuery and
 * ExecuteReader both go through PrepareStatement, which compiles the text and binds each parameter
 * in collection order to the engine's 1-based slots. ExecuteNonQuery then steps once and
 * finalizes. The reader path instead hands the prepared statement to SQLiteDataReader, which steps
 * and finalizes it. The connection is fixed at construction, and preparing needs the handle that
 * an open connection holds.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Zaltevel.Data.SQLite {
    /// <summary>
    /// One statement on a SQLiteConnection. Its parameters are bound to the statement's '?' in
    /// the order they were added.
    /// </summary>
    public class SQLiteCommand : DbCommand {
        /// <summary>
        /// Fixed at construction; the DbConnection setter refuses any change.
        /// </summary>
        private SQLiteConnection _conn;
        private string _commandText = "";
        /// <summary>
        /// Parameters are bound by position only; their names play no part in binding.
        /// </summary>
        private SQLiteParameterCollection _params = new SQLiteParameterCollection();

        public SQLiteCommand(SQLiteConnection conn) {
            _conn = conn;
        }

        public override string CommandText {
            get { return _commandText; }
            set { _commandText = value; }
        }

        protected override DbParameterCollection DbParameterCollection {
            get { return _params; }
        }

        protected override DbConnection DbConnection {
            get { return _conn; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Returns the engine's result code of the single step: SQLITE_DONE when the statement ran.
        /// SQL that the engine cannot prepare throws with the engine's message.
        /// </summary>
        public override int ExecuteNonQuery() {
            // There is one step only: a statement that yields rows stops after its first row. A
            // failing step comes back as its code, for example 19 for SQLITE_CONSTRAINT, rather
            // than as an exception.
            IntPtr statement = PrepareStatement();
            int ret = SQLiteInterop.sqlite3_step(statement);
            // Finalized whatever the step returned, so no statement is left open.
            SQLiteInterop.sqlite3_finalize(statement);
            return ret;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) {
            // The reader owns the statement from here and finalizes it on Close, or when its first
            // step fails.
            return new SQLiteDataReader(PrepareStatement(), _conn);
        }

        private IntPtr PrepareStatement() {
            IntPtr statement;
            string tail;
            // The -1 lets the engine read the text up to its terminator. Tail is not used, so any
            // text after the first statement is not run.
            if (SQLiteInterop.sqlite3_prepare_v2(_conn.Handle, _commandText, -1, out statement, out tail)
                != (int)SQLITE_ERROR.SQLITE_OK) {
                throw new SQLiteException(_conn.ErrorMessage);
            }

            // Engine slots count from 1, so parameter i goes to slot i + 1: with values ("Ann",
            // 30), "Ann" fills the first '?' and 30 the second.
            for (int i = 0; i < _params.Count; i++) {
                Bind(statement, i + 1, _params[i]);
            }
            return statement;
        }

        private static void Bind(IntPtr statement, int index, DbParameter p) {
            // Both null and DBNull.Value bind SQL NULL whatever the DbType.
            if (p.Value == null || p.Value == DBNull.Value) {
                SQLiteInterop.sqlite3_bind_null(statement, index);
                return;
            }

            switch (SQLiteInterop.DBTypeToSQLiteType(p.DbType)) {
                case SQLITE_TYPE.SQLITE_INTEGER:
                    SQLiteInterop.sqlite3_bind_int(statement, index, Convert.ToInt32(p.Value));
                    break;
                case SQLITE_TYPE.SQLITE_FLOAT:
                    SQLiteInterop.sqlite3_bind_double(statement, index, Convert.ToDouble(p.Value));
                    break;
                default:
                    // Any other type is bound as its invariant-culture text, so a double 2.5
                    // becomes "2.5" even under a culture that writes "2,5".
                    SQLiteInterop.sqlite3_bind_text(statement, index,
                        Convert.ToString(p.Value, CultureInfo.InvariantCulture), -1, -1);
                    break;
            }
        }

        public override object ExecuteScalar() {
            throw new NotSupportedException();
        }

        public override void Cancel() {
            throw new NotSupportedException();
        }

        public override void Prepare() {
            throw new NotSupportedException();
        }

        protected override DbParameter CreateDbParameter() {
            throw new NotSupportedException();
        }

        public override int CommandTimeout {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override CommandType CommandType {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        protected override DbTransaction DbTransaction {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override bool DesignTimeVisible {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override UpdateRowSource UpdatedRowSource {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
    }
}
