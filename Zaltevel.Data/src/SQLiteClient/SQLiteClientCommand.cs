using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Xml;
using Zaltevel.Data.SQLite;

namespace Zaltevel.Data.SQLiteClient {
    /// <summary>
    /// A statement run by the server of a SQLiteClientConnection. The parameters are sent first,
    /// in order, then the query; rows come back as DataSet XML and are read from a DataSet.
    /// </summary>
    public class SQLiteClientCommand : DbCommand {
        private SQLiteClientConnection _conn;
        private string _commandText = "";
        private SQLiteClientParameterCollection _params = new SQLiteClientParameterCollection();

        public SQLiteClientCommand(SQLiteClientConnection conn) {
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
        /// A FAIL reply throws with the server's reason.
        /// </summary>
        private XmlElement Send() {
            XMLTCPClient client = _conn.XMLClient;
            foreach (SQLiteClientParameter p in _params) {
                client.SendParameter(Convert.ToString(p.Value, CultureInfo.InvariantCulture));
            }

            if (!client.SendCommand(_commandText)) {
                XmlElement reason = client.Result == null ? null : client.Result["reason"];
                throw new SQLiteException(reason == null ? "No reply from the server" : reason.InnerText);
            }
            return client.Result;
        }

        /// <summary>
        /// The server answers OK only when the statement ran to its end, so this returns
        /// SQLITE_DONE, as SQLiteCommand does.
        /// </summary>
        public override int ExecuteNonQuery() {
            Send();
            return (int)SQLITE_ERROR.SQLITE_DONE;
        }

        /// <summary>
        /// Every value is read back as text. A SELECT with no rows gives a reader with no rows.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) {
            XmlElement data = Send()["returnedData"];
            DataSet ds = new DataSet();
            if (data != null && data["NewDataSet"] != null) {
                ds.ReadXml(new XmlNodeReader(data["NewDataSet"]));
            }
            if (ds.Tables.Count == 0) {
                ds.Tables.Add();
            }
            return ds.CreateDataReader();
        }

        /// <summary>
        /// The first column of the first row, or null when there is no row.
        /// </summary>
        public override object ExecuteScalar() {
            using (DbDataReader reader = ExecuteReader()) {
                return reader.Read() ? reader.GetValue(0) : null;
            }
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
