/*
 * Two tests exercise TCPServer: one runs a plain-service session from greeting to quit against the
 * shared fixture, and one starts and stops a server in a separate Mono process, then checks that
 * the port refuses connections and the process exits cleanly.
 */
using System;
using System.Diagnostics;
using Xunit;

namespace Zaltevel.Tests
{
	[Collection("Server")]
	public class TCPServerTests
	{
		[Fact]
		public void ServesAConnectionUntilQuit()
		{
			using (Peer peer = new Peer(ServerFixture.PlainPort))
			{
				Assert.StartsWith("SQLITE Server v1.2\r\n", peer.ReadUntil("OK\r\n"));
				Assert.Equal("OK\r\n", peer.Ask("use served;\r\n", "\r\n"));
				peer.Ask("quit;\r\n", "\r\n");
				// Returns only once the service closes the connection after quit, and fails if no
				// close comes within the ten-second read timeout.
				peer.ReadToEnd();
			}
		}

		[Fact]
		public void StopEndsTheServerAndNotTheProcess()
		{
			// The test host outlives an exception that escapes a pool thread, so a process of its
			// own runs the server: Mono's C# shell.
			ProcessStartInfo info = new ProcessStartInfo("csharp", "-r:Zaltevel.Net.TCPService.dll -e \"" +
				"var server = new Zaltevel.Net.TCPService.TCPServer(41236, typeof(object)); server.Start(); server.Stop(); " +
				"System.Threading.Thread.Sleep(500); try { new System.Net.Sockets.TcpClient().Connect(System.Net.IPAddress.Loopback, 41236); } " +
				"catch (System.Net.Sockets.SocketException) { Console.WriteLine(41236); }\"");
			// The DLL named by -r is resolved relative to this folder, the test output directory.
			info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			using (Process process = Process.Start(info))
			{
				// Reading all output before WaitForExit keeps a full pipe from blocking the child.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
				// The port is printed only when the connect is refused, so this proves Stop
				// released it.
				Assert.Equal("41236", output.Trim());
			}
		}
	}
}
