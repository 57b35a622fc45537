/*
 * Base for per-connection services: a derived class gets the accepted socket in its constructor,
 * and StartPolling runs a blocking receive loop on the caller's thread. Each read is decoded as
 * ASCII and passed to OnDataReceived, which can reply through Send or call CloseConnection. The
 * close flag is checked only after the handler returns.
 */
using System;
using System.Net;
using System.Net.Sockets;

using System.Text;
using System.Threading;
using log4net;

namespace Zaltevel.Net.TCPService
{
	/// <summary>
	/// Summary description for TCPServiceBase.
	/// </summary>
	public abstract class TCPServiceBase
	{
		private Socket _clientConnection;
		private bool _closeConnection;
		private static readonly ILog logger = LogManager.GetLogger(typeof(TCPServiceBase));

		public abstract void OnDataReceived(string str);

		public void CloseConnection()
		{
			logger.Debug("Conection Close requested");
			// Only sets a flag; Polling exits after the current OnDataReceived returns, and the
			// caller closes the socket.
			_closeConnection = true;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="clientConnection">socket</param>
		public TCPServiceBase(Socket clientConnection)
		{	
			_clientConnection = clientConnection;
		}

		/// <summary>
		/// Function will convert a stream parameter into bytes
		/// and send through the socket
		/// </summary>
		/// <param name="str">message to send</param>
		public void Send(string str)
		{
			// Under ASCII encoding, characters outside that range are sent as '?'.
			byte[] bytes = System.Text.Encoding.ASCII.GetBytes(str); 
			_clientConnection.Send(bytes);
		}

		public void StartPolling()
		{
			Polling();
		}

		public EndPoint GetClientEndPoint()
		{
			return _clientConnection.RemoteEndPoint;
		}

		protected void TraceHex(string str)
		{
			foreach (char ch in str)
			{
				Console.Write(Convert.ToString(ch, 16) + " ");
			}
			Console.Write("\r\n");
		}

		private void Polling()
		{
			logger.Debug("Starting Polling");
			int bytesRead = 0;
			// Reads are capped at 256 bytes, so one message can span several OnDataReceived calls,
			// or several messages can arrive in one.
			byte[] buffer = new byte[256];

			while(_clientConnection.Connected)
			{
				bytesRead = _clientConnection.Receive(buffer);
				// Zero bytes means the peer has closed its side.
				if(bytesRead < 1)
					break;

				string data = System.Text.Encoding.ASCII.GetString(buffer, 0, bytesRead);
				OnDataReceived(data);
				
				if(_closeConnection)
				{
					logger.Debug("Close Connection request actioned");
					break;
				}

				Thread.Sleep(100);
			}

			logger.Debug("Connection closing");
		}
	}
}
