/*
 * Exception that carries the remote endpoint of a connection and appends that endpoint to its
 * message when converted to a string.
 */
using System;
using System.Net;

namespace Zaltevel.Net.TCPService.Exceptions
{
	/// <summary>
	/// Summary description for IntegretyException.
	/// </summary>
	public class IntegretyException : Exception
	{
		private EndPoint _endpoint;

		public IntegretyException(string str, EndPoint endpoint)
			: base(str)
		{
			_endpoint = endpoint;
		}

		public override string ToString()
		{
			return Message + " offending connection: " + _endpoint.ToString();
		}
	}
}
