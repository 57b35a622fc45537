/*
 * Names the shared folder where both services find their .sdb database files.
 */
namespace Zaltevel.Data.SQLite
{
    public class Global
    {
        static public string DatabasePath = "Databases";
    }
}
