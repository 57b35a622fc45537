/*
 * Exposes a network client as an ADO.NET DbConnection. The connection string is parsed straight
 * into the client's host and port and into the database name. Open connects, sends a "use" command
 * when a database is named, then marks the state Open and raises OnConnectionOpened. Close
 * disconnects and raises OnConnectionClosed. Transactions, changing the database and Cancel throw
 * NotSupportedException.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using System.Collections.Generic;
using Zaltevel.Data.SQLite;

namespace Zaltevel.Data.SQLiteClient {
  public class SQLiteClientConnection : DbConnection, IDisposable {
    public delegate void ConnectionChange(string dbName);
    public event ConnectionChange OnConnectionClosed;
    public event ConnectionChange OnConnectionOpened;

    private string _dbName = "";
    /// <summary>
    /// Starts at the enum default, Closed, and changes only through SetDBState, which Open and
    /// Close call.
    /// </summary>
    private ConnectionState _connState;

    private XMLTCPClient _conn = new XMLTCPClient();

    public SQLiteClientConnection() {
    }

    /// <summary>
    /// Runs when the object is collected without Close, and closes the client only if it is still
    /// connected.
    /// </summary>
    ~SQLiteClientConnection() {
      if (_conn.IsConnected) {
        _conn.Close();
      }
    }

    protected void SetDBState(ConnectionState state) {
        _connState = state;
    }

    protected bool IsReadyForSQL() {
        if(_connState == ConnectionState.Open) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Splits on ';' and then '=', lower-casing the keys, so "HOST=db;Port=9000" gives host "db",
    /// port 9000 and database "". Each segment must contain '=', host and port must be present with
    /// an integer port, and a key repeated in any case makes Dictionary.Add throw.
    /// </summary>
    public static void ParseConnectionString(string str, out string host, out int port, out string database) {
        Dictionary<string, string> settings = new Dictionary<string,string>();
        string[] split = str.Split(new char[] {';'});

        foreach (string item in split) {
            string[] keyValue = item.Split(new char[] {'='});
            settings.Add(keyValue[0].ToLower(), keyValue[1]);
        }

        host = settings["host"];
        port = int.Parse(settings["port"]);
        if(settings.ContainsKey("database")) {
            database = settings["database"];
        }
        else {
            database = "";
        }
    }

    public static string BuildConnectionString(string host, int port, string database) {
      return String.Format("Host={0};Port={1};Database={2}", host, port, database);
    }

    /// <summary>
    /// The getter rebuilds the string from the current values, so setting "host=db;port=9000" reads
    /// back as "Host=db;Port=9000;Database=".
    /// </summary>
    public override string ConnectionString {
      get {
        return SQLiteClientConnection.BuildConnectionString(_conn.Host, _conn.Port, _dbName);
      }
      set {
        SQLiteClientConnection.ParseConnectionString(value, out _conn.Host, out _conn.Port, out _dbName);
      }
    }

    public XMLTCPClient XMLClient {
      get {
        return _conn;
      }
    }

    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) {
      throw new NotSupportedException();
    }

    public override string Database {
      get {
        return _dbName;
      }
    }

    public override void Open() {
      _conn.Open();
      if(_dbName != "") {
        // A failed "use" closes the socket and throws before SetDBState runs, so State keeps its
        // previous value.
        if(!_conn.SendCommand(String.Format("use {0};", _dbName))) {
          _conn.Close();
          throw new SQLiteException("Error selecting database");
        }
      }
      SetDBState(ConnectionState.Open);
      if (OnConnectionOpened != null) {
        OnConnectionOpened(_dbName);
      }
    }

    public override void ChangeDatabase(string databaseName) {
      throw new NotSupportedException();
    }

    public override void Close() {
      _conn.Close();
      SetDBState(ConnectionState.Closed);
      if (OnConnectionClosed != null) {
        OnConnectionClosed(_dbName);
      }
    }

    protected override DbCommand CreateDbCommand() {
      return new SQLiteClientCommand(this);
    }

    public override string DataSource {
      get {
        return SQLiteClientConnection.BuildConnectionString(_conn.Host, _conn.Port, _dbName);
      }
    }

    public void Cancel() {
      throw new NotSupportedException();
    }

    public override string ServerVersion {
      get { return "1"; }
    }

    public override ConnectionState State {
      get { return _connState; }
    }

    void IDisposable.Dispose() {
      this.Close();
    }
  }
}
