/*
 * Exercises the remote client end to end against the XML port of a shared server fixture. It also
 * tests the two parameter collections and how the bare TCP client reports a failed send. The
 * Server collection keeps these tests from running in parallel with the other service tests. Each
 * test opens its own database name, so one test's tables do not clash with another's.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using Zaltevel.Data.SQLite;
using Zaltevel.Data.SQLiteClient;

namespace Zaltevel.Tests
{
	/// <summary>
	/// SQLiteClientConnection against the XML service, and the parameter collections of both commands.
	/// </summary>
	[Collection("Server")]
	public class SQLiteClientTests
	{
		/// <summary>
		/// Each call opens a fresh connection to the fixture's XML port on the given database.
		/// </summary>
		private static SQLiteClientConnection Open(string database)
		{
			SQLiteClientConnection conn = new SQLiteClientConnection();
			conn.ConnectionString = SQLiteClientConnection.BuildConnectionString("127.0.0.1", ServerFixture.XmlPort, database);
			conn.Open();
			return conn;
		}

		private static DbCommand Command(DbConnection conn, string sql)
		{
			DbCommand cmd = conn.CreateCommand();
			cmd.CommandText = sql;
			return cmd;
		}

		[Fact]
		public void StoresAndReadsBack()
		{
			SQLiteClientConnection conn = Open("client");
			Command(conn, "CREATE TABLE people (name TEXT, age INTEGER)").ExecuteNonQuery();
			DbCommand insert = Command(conn, "INSERT INTO people VALUES (?, ?)");
			// Add takes a raw value and returns its position. The ampersand checks that the text
			// survives the XML round trip unchanged.
			Assert.Equal(0, insert.Parameters.Add("Ann & Co"));
			Assert.Equal(1, insert.Parameters.Add(41));
			insert.ExecuteNonQuery();

			using (DbDataReader reader = Command(conn, "SELECT name, age FROM people").ExecuteReader())
			{
				Assert.True(reader.Read());
				Assert.Equal("Ann & Co", reader.GetValue(0));
				// The remote reader gives every value as text, so the INTEGER 41 reads back as
				// "41".
				Assert.Equal("41", reader.GetValue(1));
				Assert.False(reader.Read());
			}
			// ExecuteScalar gives the first cell, here the count "1", and null when the SELECT
			// yields no row.
			Assert.Equal("1", Command(conn, "SELECT COUNT(*) FROM people").ExecuteScalar());
			Assert.Null(Command(conn, "SELECT name FROM people WHERE age = 0").ExecuteScalar());
			conn.Close();
		}

		[Fact]
		public void RefusedStatementsAndDatabasesThrow()
		{
			SQLiteClientConnection conn = Open("refused");
			SQLiteException ex = Assert.Throws<SQLiteException>(() => Command(conn, "SELECT * FROM nothere").ExecuteNonQuery());
			// The message is the engine's own, passed through as the server's reason.
			Assert.Equal("no such table: nothere", ex.Message);
			conn.Close();

			// A database name that climbs out of the server's folder fails in Open itself.
			Assert.Throws<SQLiteException>(() => Open("../outside"));
		}

		[Fact]
		public void OpenAndCloseRaiseTheirEvents()
		{
			List<string> seen = new List<string>();
			SQLiteClientConnection conn = new SQLiteClientConnection();
			conn.ConnectionString = SQLiteClientConnection.BuildConnectionString("127.0.0.1", ServerFixture.XmlPort, "events");
			conn.OnConnectionOpened += name => seen.Add("opened " + name);
			conn.OnConnectionClosed += name => seen.Add("closed " + name);
			conn.Open();
			conn.Close();
			// Handlers receive the database name, opened before closed.
			Assert.Equal(new[] { "opened events", "closed events" }, seen);
		}
	

		[Fact]
		public void ParameterCollectionsFindAParameterByItselfAndByName()
		{
			// The same steps run on the local command's collection and on the client command's
			// collection.
			foreach (DbCommand cmd in new DbCommand[] { new SQLiteCommand(new SQLiteConnection()), new SQLiteClientConnection().CreateCommand() })
			{
				SQLiteClientParameter first = new SQLiteClientParameter();
				first.ParameterName = "first";
				first.Value = "a";
				SQLiteClientParameter second = new SQLiteClientParameter();
				cmd.Parameters.Add(first);
				cmd.Parameters.Add(second);
				Assert.True(cmd.Parameters.Contains("first"));
				// Contains(string) matches ParameterName, not Value.
				Assert.False(cmd.Parameters.Contains("a"));
				Assert.Equal(1, cmd.Parameters.IndexOf(second));
				cmd.Parameters.Remove(first);
				// IndexOf compares the parameter objects themselves; removing the first moves the
				// second from 1 to 0.
				Assert.Equal(0, cmd.Parameters.IndexOf(second));
			}
		}

		[Fact]
		public void WriteReportsASendThatFails()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			SimpleTCPClient client = new SimpleTCPClient();
			client.Host = "127.0.0.1";
			client.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			client.Open();
			Socket peer = listener.AcceptSocket();
			// Closing with a zero linger resets the connection.
			peer.LingerState = new LingerOption(true, 0);
			peer.Close();
			listener.Stop();
			// The pause lets the reset reach the client's socket before the write.
			Thread.Sleep(200);
			// Write reports the failed send as false instead of throwing.
			Assert.False(client.Write("<query>show databases</query>"));
		}
	}
}
