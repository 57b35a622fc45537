using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Xunit;
using Zaltevel.Data.SQLite;
using Zaltevel.Net.TCPService;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zaltevel.Tests
{
	/// <summary>
	/// Both services, joined to TCPServer as Program joins them, on test ports and a database
	/// folder of the tests' own.
	/// </summary>
	public class ServerFixture : IDisposable
	{
		public const int XmlPort = 41234;
		public const int PlainPort = 41235;
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "zaltevel-tests-" + Guid.NewGuid().ToString("N"));
		private TCPServer _xml;
		private TCPServer _plain;

		public ServerFixture()
		{
			Directory.CreateDirectory(Folder);
			Global.DatabasePath = Folder + Path.DirectorySeparatorChar;
			_xml = new TCPServer(XmlPort, typeof(SQLiteService));
			_xml.Start();
			_plain = new TCPServer(PlainPort, typeof(SQLiteServicePlain));
			_plain.Start();
		}

		public void Dispose()
		{
			_xml.Stop();
			_plain.Stop();
		}
	}

	[CollectionDefinition("Server")]
	public class ServerCollection : ICollectionFixture<ServerFixture>
	{
	}

	/// <summary>
	/// A raw TCP peer of a service; every read gives up after ten seconds.
	/// </summary>
	public class Peer : IDisposable
	{
		private TcpClient _tcp = new TcpClient();
		private NetworkStream _stream;
		private string _got = "";

		public Peer(int port)
		{
			_tcp.Connect("127.0.0.1", port);
			_tcp.ReceiveTimeout = 10000;
			_stream = _tcp.GetStream();
		}

		/// <summary>
		/// Sends the text, then returns what arrives up to and including 'until'.
		/// </summary>
		public string Ask(string text, string until)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			_stream.Write(bytes, 0, bytes.Length);
			return ReadUntil(until);
		}

		public string ReadUntil(string until)
		{
			while (_got.IndexOf(until) < 0)
			{
				if (!ReadMore())
					throw new IOException("Connection closed after: " + _got);
			}
			int end = _got.IndexOf(until) + until.Length;
			string reply = _got.Substring(0, end);
			_got = _got.Substring(end);
			return reply;
		}

		/// <summary>
		/// Returns all that arrives until the service closes the connection.
		/// </summary>
		public string ReadToEnd()
		{
			while (ReadMore())
			{
			}
			return _got;
		}

		private bool ReadMore()
		{
			byte[] buffer = new byte[4096];
			int count = _stream.Read(buffer, 0, buffer.Length);
			_got += Encoding.ASCII.GetString(buffer, 0, count);
			return count > 0;
		}

		public void Dispose()
		{
			_tcp.Close();
		}
	}
}
