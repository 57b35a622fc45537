/*
 * Sends raw XML to the service through Peer and compares the replies as strings. It covers
 * database selection, listing, parameterised statements and SELECT results. A database is a file
 * in the fixture's folder, named after the use argument plus .sdb. A second connection to the same
 * name sees the earlier changes.
 */
using System.IO;
using Xunit;

namespace Zaltevel.Tests
{
	/// <summary>
	/// The XML service: one &lt;result&gt; a query, parameters ahead of the query they belong to.
	/// </summary>
	[Collection("Server")]
	public class SQLiteServiceTests
	{
		/// <summary>
		/// The exact reply to a statement that ran; comparisons are on the whole string.
		/// </summary>
		private const string OK = "<result><return>OK</return></result>";
		private readonly ServerFixture _server;

		public SQLiteServiceTests(ServerFixture server)
		{
			_server = server;
		}

		/// <summary>
		/// Reads up to the closing &lt;/result&gt;, which ends every XML reply.
		/// </summary>
		private static string Query(Peer peer, string sql)
		{
			return peer.Ask("<query>" + sql + "</query>", "</result>");
		}

		[Fact]
		public void UseOpensOrCreatesTheDatabaseInItsFolder()
		{
			using (Peer peer = new Peer(ServerFixture.XmlPort))
			{
				Assert.Equal(OK, Query(peer, "use created;"));
				Assert.True(File.Exists(Path.Combine(_server.Folder, "created.sdb")));
				Assert.Contains("<reason>No Database Specified.", Query(peer, "use ;"));
				// A name that climbs out of the folder gets a reason of its own, distinct from an
				// unopenable name's.
				Assert.Equal("<result><return>FAIL</return><reason>Invalid Database Name</reason></result>", Query(peer, "use ../x;"));
				// A file the engine can't open is refused, and the connection goes on.
				Assert.Equal("<result><return>FAIL</return><reason>Unknown Error</reason></result>", Query(peer, "use sub/x;"));
				Assert.Equal(OK, Query(peer, "use created;"));
			}
		}

		[Fact]
		public void ShowDatabasesListsTheFiles()
		{
			using (Peer peer = new Peer(ServerFixture.XmlPort))
			{
				Query(peer, "use listed;");
				Assert.Contains("<DBName>listed</DBName>", Query(peer, "show databases"));
			}
		}

		[Fact]
		public void StatementsBindParametersInOrderAndChangeTheFile()
		{
			using (Peer peer = new Peer(ServerFixture.XmlPort))
			{
				Query(peer, "use changed;");
				Assert.Equal(OK, Query(peer, "CREATE TABLE t (id INTEGER PRIMARY KEY, name TEXT)"));
				// The two parameters fill the '?' slots in send order: id 1, name one.
				Assert.Equal(OK, peer.Ask("<parameter>1</parameter><parameter>one</parameter><query>INSERT INTO t VALUES (?, ?)</query>", "</result>"));
				Assert.Equal(OK, Query(peer, "INSERT INTO t VALUES (2, 'two')"));
				Assert.Equal(OK, Query(peer, "UPDATE t SET name = 'uno' WHERE id = 1"));
				Assert.Equal(OK, Query(peer, "DELETE FROM t WHERE id = 2"));
				// A duplicate key is reported by the code's name rather than by an engine message.
				Assert.Equal("<result><return>FAIL</return><reason>SQLITE_CONSTRAINT</reason></result>", Query(peer, "INSERT INTO t VALUES (1, 'again')"));
				// A refused statement's parameters are not bound to the next one.
				Assert.Contains("<reason>no such table: nothere</reason>", peer.Ask("<parameter>8</parameter><query>INSERT INTO nothere VALUES (?)</query>", "</result>"));
				// If the 8 had stayed queued, this insert would get (8, '9'); the SELECT below
				// expects id 9 named nine.
				Assert.Equal(OK, peer.Ask("<parameter>9</parameter><parameter>nine</parameter><query>INSERT INTO t VALUES (?, ?)</query>", "</result>"));
				// A query ahead of a parameter in the same chunk runs first.
				Assert.Equal(OK + OK, peer.Ask("<query>INSERT INTO t VALUES (2, 'two')</query><parameter>3</parameter><query>INSERT INTO t VALUES (?, 'three')</query>", OK + OK));
			}
			// A fresh connection shows the changes reached the file.
			using (Peer peer = new Peer(ServerFixture.XmlPort))
			{
				Query(peer, "use changed;");
				// The expected rows: 1 renamed uno, 2 deleted and inserted again, 3 from the bound
				// parameter, and 9 from the later insert.
				Assert.Contains("<NewDataSet><Table><id>1</id><name>uno</name></Table><Table><id>2</id><name>two</name></Table><Table><id>3</id><name>three</name></Table><Table><id>9</id><name>nine</name></Table></NewDataSet>", Query(peer, "SELECT * FROM t"));
			}
		}

		[Fact]
		public void SelectReturnsRowsOrTheEnginesMessage()
		{
			using (Peer peer = new Peer(ServerFixture.XmlPort))
			{
				Query(peer, "use selected;");
				Query(peer, "CREATE TABLE p (id INTEGER, price FLOAT)");
				Query(peer, "INSERT INTO p VALUES (1, NULL)");
				Query(peer, "INSERT INTO p VALUES (2, 2.5)");
				// Row 1's NULL price has no element at all in its row.
				Assert.Contains("<returnedData><NewDataSet><Table><id>1</id></Table><Table><id>2</id><price>2.5</price></Table></NewDataSet></returnedData>",
					Query(peer, "SELECT * FROM p"));
				Assert.Equal("<result><return>FAIL</return><reason>no such table: nothere</reason></result>", Query(peer, "SELECT * FROM nothere"));
			}
		}

		[Fact]
		public void QuitClosesTheConnection()
		{
			using (Peer peer = new Peer(ServerFixture.XmlPort))
			{
				// quit gets no reply; reading to the end yields nothing because the server closes
				// the connection.
				peer.Ask("<query>quit</query>", "");
				Assert.Equal("", peer.ReadToEnd());
			}
		}
	}
}
