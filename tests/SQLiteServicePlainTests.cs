/*
 * Drives the plain-text port through Peer with raw commands and checks the exact replies. Each
 * reply is read up to the line ending, or the "Rows returned" line, that closes it.
 */
using Xunit;

namespace Zaltevel.Tests
{
	/// <summary>
	/// The plain-text service: each command ends with ";\r\n".
	/// </summary>
	[Collection("Server")]
	public class SQLiteServicePlainTests
	{
		[Fact]
		public void ListsDatabasesAndTables()
		{
			using (Peer peer = new Peer(ServerFixture.PlainPort))
			{
				// The greeting OK must be read off before the first command so that replies line
				// up with their commands.
				peer.ReadUntil("OK\r\n");
				// An unopenable path is refused with a generic reason.
				Assert.Equal("FAIL - Unknown error\r\n", peer.Ask("use sub/x;\r\n", "\r\n"));
				Assert.Equal("OK\r\n", peer.Ask("use plainlist;\r\n", "\r\n"));
				peer.Ask("CREATE TABLE listed (id INTEGER);\r\n", "\r\n");
				// The leading CRLF lets the name match as a whole line, even when it is listed
				// first.
				Assert.Contains("\r\nplainlist\r\n", "\r\n" + peer.Ask("show databases;\r\n", "OK\r\n"));
				// The count line tallies the names listed.
				Assert.Equal("listed\r\nOK - 1 Rows returned\r\n", peer.Ask("show tables;\r\n", "returned\r\n"));
			}
		}

		[Fact]
		public void SelectPrintsTypedHeaderAndRows()
		{
			using (Peer peer = new Peer(ServerFixture.PlainPort))
			{
				peer.ReadUntil("OK\r\n");
				peer.Ask("use plainselect;\r\n", "\r\n");
				Assert.Equal("OK\r\n", peer.Ask("CREATE TABLE t (id INTEGER, price FLOAT, name TEXT);\r\n", "\r\n"));
				peer.Ask("INSERT INTO t VALUES (1, NULL, NULL);\r\n", "\r\n");
				peer.Ask("INSERT INTO t VALUES (2, 2.5, 'two');\r\n", "\r\n");
				// The first row's NULLs take their column's declared type.
				Assert.Equal("id(System.Int32)\tprice(System.Decimal)\tname(System.String)\t\r\n1\tNULL\tNULL\t\r\n2\t2.5\ttwo\t\r\nOK - 2 Rows returned\r\n",
					peer.Ask("SELECT * FROM t;\r\n", "returned\r\n"));
				// Syntax errors come back with the engine's own message.
				Assert.Equal("FAIL - near \"BOGUS\": syntax error\r\n", peer.Ask("BOGUS;\r\n", "\r\n"));
			}
		}
	}
}
