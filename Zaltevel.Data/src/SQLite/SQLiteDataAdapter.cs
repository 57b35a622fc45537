namespace Zaltevel.Data.SQLite {
    /// <summary>
    /// Fills a DataSet from one SELECT on a SQLiteConnection.
    /// </summary>
    public class SQLiteDataAdapter : System.Data.Common.DbDataAdapter {
        public SQLiteDataAdapter(string sql, SQLiteConnection conn) {
            SQLiteCommand cmd = new SQLiteCommand(conn);
            cmd.CommandText = sql;
            SelectCommand = cmd;
        }
    }
}
