/*
 * Walks the result rows of a statement prepared by SQLiteCommand and converts cells to .NET
 * values. _step holds the engine's last step code, and _started tells whether Read has taken the
 * row stepped to at construction; together they make Read step only after its first call and only
 * while rows remain. The reader owns the statement: Close finalizes it and zeroes the handle,
 * which is what IsClosed reports. A failed step closes the reader before throwing. Values are
 * typed from each cell's storage class by way of SQLiteInterop's DbType mapping.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Zaltevel.Data.SQLite {
    /// <summary>
    /// Forward-only rows of a prepared statement. The first step runs when the reader is made, so
    /// the column types are known before Read and a refused statement throws at once. GetValue
    /// gives null for a NULL cell; GetValues gives DBNull.Value, as a DataTable wants.
    /// </summary>
    public class SQLiteDataReader : DbDataReader {
        private IntPtr _statement;
        private SQLiteConnection _conn;
        /// <summary>
        /// Last code from sqlite3_step: SQLITE_ROW (100) while a row is current, SQLITE_DONE (101)
        /// after the last row.
        /// </summary>
        private int _step;
        private bool _started = false;

        internal SQLiteDataReader(IntPtr statement, SQLiteConnection conn) {
            _statement = statement;
            _conn = conn;
            // Stepping here makes the constructor throw for a statement the engine refuses at run
            // time, so the caller gets no reader to close.
            Step();
        }

        private void Step() {
            _step = SQLiteInterop.sqlite3_step(_statement);
            if (_step != (int)SQLITE_ERROR.SQLITE_ROW && _step != (int)SQLITE_ERROR.SQLITE_DONE) {
                // The message is read before Close, so it describes the failed step and not the
                // finalize call that follows.
                string message = _conn.ErrorMessage;
                Close();
                throw new SQLiteException(message);
            }
        }

        /// <summary>
        /// The first call moves onto the row already stepped to; the statement is never stepped
        /// again once it is done.
        /// </summary>
        public override bool Read() {
            // Take two rows: the constructor steps to row 1, and the first Read returns true
            // without stepping. The second Read steps to row 2. The third steps to DONE and
            // returns false, and later calls see DONE and return false without stepping. With no
            // rows the constructor already holds DONE, so the first Read returns false.
            if (_started && _step == (int)SQLITE_ERROR.SQLITE_ROW) {
                Step();
            }
            _started = true;
            return _step == (int)SQLITE_ERROR.SQLITE_ROW;
        }

        public override int FieldCount {
            get { return SQLiteInterop.sqlite3_column_count(_statement); }
        }

        public override string GetName(int ordinal) {
            return Marshal.PtrToStringAnsi(SQLiteInterop.sqlite3_column_name(_statement, ordinal));
        }

        public override Type GetFieldType(int ordinal) {
            return ToType(SQLiteInterop.SQLiteTypeToDBType(SQLiteInterop.LookupColumnType(_statement, ordinal)));
        }

        /// <summary>
        /// Int32 and Decimal map to int and decimal; every other DbType comes back as string.
        /// </summary>
        private static Type ToType(DbType type) {
            switch (type) {
                case DbType.Int32: return typeof(int);
                case DbType.Decimal: return typeof(decimal);
                default: return typeof(string);
            }
        }

        public override object GetValue(int ordinal) {
            // Typing follows each cell's own storage class, so cells of one column can come back
            // as different .NET types from row to row.
            SQLITE_TYPE type = (SQLITE_TYPE)SQLiteInterop.sqlite3_column_type(_statement, ordinal);
            if (type == SQLITE_TYPE.SQLITE_NULL) {
                return null;
            }

            switch (SQLiteInterop.SQLiteTypeToDBType(type)) {
                case DbType.Int32:
                    return SQLiteInterop.sqlite3_column_int(_statement, ordinal);
                case DbType.Decimal:
                    // Parsed from the engine's text form with NumberStyles.Float in the invariant
                    // culture: "2.5" gives 2.5m and "1e3" gives 1000m.
                    return decimal.Parse(GetString(ordinal), NumberStyles.Float, CultureInfo.InvariantCulture);
                default:
                    return GetString(ordinal);
            }
        }

        public override int GetValues(object[] values) {
            // Fills only as many slots as both the array and the row have: a five-slot array on a
            // two-column row gets two values, and the call returns 2.
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++) {
                values[i] = GetValue(i) ?? DBNull.Value;
            }
            return count;
        }

        public override string GetString(int ordinal) {
            // The engine's text is turned into a string with the ANSI code page.
            return Marshal.PtrToStringAnsi(SQLiteInterop.sqlite3_column_text(_statement, ordinal));
        }

        public override bool IsDBNull(int ordinal) {
            throw new NotSupportedException();
        }

        public override bool NextResult() {
            // One statement yields one result set, so there is never a next one.
            return false;
        }

        public override bool IsClosed {
            get { return _statement == IntPtr.Zero; }
        }

        public override void Close() {
            // A second Close passes the zeroed handle to sqlite3_finalize, which the engine
            // accepts as a no-op.
            SQLiteInterop.sqlite3_finalize(_statement);
            _statement = IntPtr.Zero;
        }

        public override int RecordsAffected {
            get { throw new NotSupportedException(); }
        }

        public override bool HasRows {
            get { throw new NotSupportedException(); }
        }

        public override int Depth {
            get { throw new NotSupportedException(); }
        }

        public override object this[int ordinal] {
            get { throw new NotSupportedException(); }
        }

        public override object this[string name] {
            get { throw new NotSupportedException(); }
        }

        public override DataTable GetSchemaTable() {
            throw new NotSupportedException();
        }

        public override IEnumerator GetEnumerator() {
            throw new NotSupportedException();
        }

        public override int GetOrdinal(string name) {
            throw new NotSupportedException();
        }

        public override string GetDataTypeName(int ordinal) {
            throw new NotSupportedException();
        }

        public override bool GetBoolean(int ordinal) {
            throw new NotSupportedException();
        }

        public override byte GetByte(int ordinal) {
            throw new NotSupportedException();
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) {
            throw new NotSupportedException();
        }

        public override char GetChar(int ordinal) {
            throw new NotSupportedException();
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) {
            throw new NotSupportedException();
        }

        public override DateTime GetDateTime(int ordinal) {
            throw new NotSupportedException();
        }

        public override decimal GetDecimal(int ordinal) {
            throw new NotSupportedException();
        }

        public override double GetDouble(int ordinal) {
            throw new NotSupportedException();
        }

        public override float GetFloat(int ordinal) {
            throw new NotSupportedException();
        }

        public override Guid GetGuid(int ordinal) {
            throw new NotSupportedException();
        }

        public override short GetInt16(int ordinal) {
            throw new NotSupportedException();
        }

        public override int GetInt32(int ordinal) {
            throw new NotSupportedException();
        }

        public override long GetInt64(int ordinal) {
            throw new NotSupportedException();
        }
    }
}
