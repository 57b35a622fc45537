/*
 * Demo of the remote client: it opens a connection, using the first argument or a local default
 * string, and creates the people table. It inserts two rows with positional parameters, prints
 * every row and the row count, then closes.
 */
using System;
using System.Data.Common;
using Zaltevel.Data.SQLiteClient;

namespace SQLiteDemoClient
{
	/// <summary>
	/// Stores two rows through the XML service and reads them back.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			SQLiteClientConnection conn = new SQLiteClientConnection();
			conn.ConnectionString = args.Length > 0 ? args[0] : "Host=localhost;Port=1234;Database=example";
			conn.Open();

			DbCommand cmd = conn.CreateCommand();
			// IF NOT EXISTS lets the demo run again on the same database; each run then adds two
			// more rows, so the printed count grows.
			cmd.CommandText = "CREATE TABLE IF NOT EXISTS people (name TEXT, age INTEGER)";
			cmd.ExecuteNonQuery();

			string[] names = { "Ann", "Bob" };
			// Ann gets age 30 and Bob 31. A fresh command for each row keeps one insert's two
			// parameters from piling onto the previous row's.
			for (int i = 0; i < names.Length; i++)
			{
				cmd = conn.CreateCommand();
				cmd.CommandText = "INSERT INTO people (name, age) VALUES (?, ?)";
				cmd.Parameters.Add(names[i]);
				cmd.Parameters.Add(30 + i);
				cmd.ExecuteNonQuery();
			}

			cmd = conn.CreateCommand();
			cmd.CommandText = "SELECT name, age FROM people";
			using (DbDataReader reader = cmd.ExecuteReader())
			{
				while (reader.Read())
					Console.WriteLine("{0}\t{1}", reader.GetValue(0), reader.GetValue(1));
			}

			// The command reused here has no parameters, so only the new text goes to the server.
			cmd.CommandText = "SELECT COUNT(*) FROM people";
			Console.WriteLine("{0} rows", cmd.ExecuteScalar());

			conn.Close();
		}
	}
}
