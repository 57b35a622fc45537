/*
 * Holds a positional parameter's value, name and DbType. SQLiteCommand reads Value and DbType when
 * binding, and the client command sends Value's invariant-culture text. Every other member throws
 * NotSupportedException on each access.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Zaltevel.Data.SQLite {
    /// <summary>
    /// A value bound to a '?' of a statement, in the order of the command's collection. The
    /// DbType chooses the bind call and stays String unless it is set.
    /// </summary>
    public class SQLiteParameter : DbParameter {
        /// <summary>
        /// Both null and DBNull.Value bind SQL NULL.
        /// </summary>
        private object _value;
        /// <summary>
        /// Binding ignores the name; lookups by name, such as Contains("first") in the tests, match
        /// on it.
        /// </summary>
        private string _name = "";
        private DbType _dbType = DbType.String;

        public override object Value {
            get { return _value; }
            set { _value = value; }
        }

        public override string ParameterName {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Read by SQLiteCommand.Bind on each execution, so a change takes effect on the next run.
        /// </summary>
        public override DbType DbType {
            get { return _dbType; }
            set { _dbType = value; }
        }

        public override void ResetDbType() {
            throw new NotSupportedException();
        }

        public override ParameterDirection Direction {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override bool IsNullable {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override int Size {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override string SourceColumn {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override bool SourceColumnNullMapping {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override DataRowVersion SourceVersion {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
    }
}
