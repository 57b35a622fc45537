/*
 * Accepts TCP connections on one port and runs each one through a new service object of a type
 * given at construction. The constructors bind the listener to every local IPv4 address. Start
 * listens and posts a single asynchronous accept. Each accept callback raises OnClientConnection,
 * posts the next accept, then hands the socket to ClientHandler asynchronously. ClientHandler
 * builds the service by reflection and blocks in its receive loop until the session ends. Stop
 * closes the listener, which ends the accept chain.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using log4net;
using Zaltevel.Net.TCPService.Exceptions;

namespace Zaltevel.Net.TCPService
{
	/// <summary>
	/// Control structure for providing TCP Server Information
	/// </summary>
	class TCPConnectionInfo
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public TCPConnectionInfo()
		{
		}
	}

	/// <summary>
	/// TCP/Server .NET class
	/// </summary>
	public class TCPServer
	{
		/// <summary>
		/// Signature of OnClientConnection; it receives only the client's IP address, not its port
		/// or socket.
		/// </summary>
		public delegate void OnConnection(System.Net.IPAddress client);

		/// <summary>
		/// OnClientConnection - the delegate method, called whenever a client connects.
		/// </summary>
		public event OnConnection OnClientConnection;

		/// <summary>
		/// adding a created service type variable optional
		/// </summary>
		public Type _type;

		/// <summary>
		/// Bound to ClientHandler in each constructor and invoked asynchronously per accepted
		/// socket, so a long session does not block accepting.
		/// </summary>
		private SocketHandler _clientHandler;
		private static int _iChunkSize = 256;
		/// <summary>
		/// IPv4-only listener created with the instance; the constructors bind it, Start listens on
		/// it and Stop closes it.
		/// </summary>
		private Socket _listenerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		private static readonly ILog logger = LogManager.GetLogger(typeof(TCPServer));

		/// <summary>
		/// Validation for client connections
		/// </summary>
		/// <param name="client">Socket of client connection</param>
		private delegate void SocketHandler(Socket client);


		/// <summary>
		/// type must derive from TCPServiceBase and have a public constructor taking one Socket,
		/// since ClientHandler creates it that way and casts the result.
		/// </summary>
		public TCPServer(int port, Type type)
		{
			logger.DebugFormat("TCP Server Configured to {0}", port);

			IPAddress localaddr = System.Net.IPAddress.Any;
			IPEndPoint localEP = new IPEndPoint(localaddr, port);

			_clientHandler = new SocketHandler(this.ClientHandler);
			_listenerSocket.Bind(localEP);
			_iChunkSize = 512;
			_type = type;
		}

		public TCPServer(int port, Type type, int iBufferSize)
		{
			logger.DebugFormat("TCP Server Configured to {0}", port);

			IPAddress localaddr = System.Net.IPAddress.Any;
			IPEndPoint localEP = new IPEndPoint(localaddr, port);

			_clientHandler = new SocketHandler(this.ClientHandler);
			_listenerSocket.Bind(localEP);
			_iChunkSize = iBufferSize;
			_type = type;
		}


		/// <summary>
		/// Start TCP Server
		/// </summary>
		public void Start()
		{
			logger.DebugFormat("TCP Server Starting");
			// Allows up to 10 pending connections; Listen relies on the Bind done in the
			// constructor.
			_listenerSocket.Listen(10);
			_listenerSocket.BeginAccept(new AsyncCallback(AcceptCallback), _listenerSocket);
		}

		/// <summary>
		/// Stop TCP Server
		/// </summary>
		public void Stop()
		{
			logger.DebugFormat("TCP Server Stopping");
			_listenerSocket.Close();
		}


		protected void AcceptCallback(IAsyncResult ar)
		{
			logger.DebugFormat("AcceptCallback {0}", Thread.CurrentThread.ManagedThreadId.ToString());

			// The listener arrives as the async state, both from Start and from the re-armed
			// accept.
			Socket listener = (Socket)ar.AsyncState;
			Socket client;
			try
			{
				client = listener.EndAccept(ar);
			}
			catch(ObjectDisposedException)
			{
				// Stop closed the listener; this server takes no more connections.
				return;
			}
			// The event runs on this callback thread before the next accept is posted, so a slow
			// subscriber delays accepting further clients.
			if (OnClientConnection != null)
			{
				IPEndPoint clientEndPoint = (IPEndPoint)client.RemoteEndPoint;
				OnClientConnection(clientEndPoint.Address);
			}

			// Posted before the client is handed off, so exactly one accept is outstanding while
			// sessions run.
			listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);
			_clientHandler.BeginInvoke(client, null, this);

		}

		protected void ClientHandler(Socket client)
		{
			logger.DebugFormat("ClientHandler {0}", Thread.CurrentThread.ManagedThreadId.ToString());

			TCPServiceBase _service;

			try
			{
				object[] constructorArgs = new object[1];
				constructorArgs[0] = client;
				// A constructor exception reaches the generic catch wrapped by reflection, so only
				// an IntegretyException thrown from StartPolling reaches the integrity catch.
				_service = (TCPServiceBase)Activator.CreateInstance(_type, constructorArgs);
				logger.Debug("Starting polling");
				_service.StartPolling();
			}
			catch(IntegretyException exIntegrety)
			{
				logger.Fatal("Integrety Exception Caught... Connection Closing");
				logger.Fatal(exIntegrety.ToString());
				// One integrity failure stops the whole server: the pending EndAccept then throws
				// ObjectDisposedException and the accept chain ends.
				Stop();
			}
			catch(Exception ex)
			{
				logger.Fatal("Exception Caught... Connection Closing");
				logger.Fatal(ex.ToString());
			}
			finally
			{
				// Runs on every path, so the client socket is closed whether the session ended
				// normally or threw.
				client.Close();
			}
		}

		protected IPAddress LocalAddress()
		{
			// Returns the first address DNS gives for the machine name, which need not be the
			// address the listener serves on.
			return Dns.GetHostEntry(Environment.MachineName).AddressList[0];
		}


	}
}
