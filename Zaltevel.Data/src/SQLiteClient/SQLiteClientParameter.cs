using Zaltevel.Data.SQLite;

namespace Zaltevel.Data.SQLiteClient {
    /// <summary>
    /// A parameter sent ahead of a remote command; the server binds it to the next '?'.
    /// </summary>
    public class SQLiteClientParameter : SQLiteParameter {
    }
}
