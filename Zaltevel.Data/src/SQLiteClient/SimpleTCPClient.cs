/*
 * Wraps a TcpClient to send and receive ASCII text over one connection to Host and Port. Open
 * connects and caches the network stream, and Write and Read use that stream. Close discards both,
 * so a later Open starts on a fresh socket.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Zaltevel.Data.SQLiteClient {
    public class SimpleTCPClient {
        public bool IsConnected {
            get {
                if (_client == null) {
                    return false;
                }

                return _client.Connected;
            }
        }

        public string Host = "";
        public int Port = 1234;

        /// <summary>
        /// A TcpClient cannot be reconnected once closed, so Close puts a new one in its place.
        /// </summary>
        private TcpClient _client = new TcpClient();
        protected NetworkStream _stream;

        public SimpleTCPClient() {
        }

        /// <summary>
        /// Host and Port must be set first. A failed connect throws from TcpClient and leaves
        /// _stream unset.
        /// </summary>
        public void Open() {
            _client.Connect(Host, Port);
            _stream = _client.GetStream();
        }

        public void Close() {
            _client.Close();
            _client = new TcpClient();
            _stream = null;
        }

        /// <summary>
        /// Returns false when not connected, or when the write fails; a write error closes the
        /// socket.
        /// </summary>
        public bool Write(string str) {
            if (_stream == null || !_client.Connected) {
                return false;
            }

            byte[] arr = Encoding.ASCII.GetBytes(str);
            try {
                _stream.Write(arr, 0, arr.Length);
            }
            catch (Exception) {
                _client.Close();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns only bytes already waiting, read in chunks of up to 256 bytes, and stops once
        /// none are left; for example, 600 waiting bytes may come back in reads of 256, 256 and 88.
        /// It gives "" when nothing has arrived yet.
        /// </summary>
        public string Read() {
            if (_stream == null || !_client.Connected) {
                return "";
            }

            byte[] arr = new byte[256];
            int numBytes = 1;

            StringBuilder data = new StringBuilder();
            while (_stream.DataAvailable && numBytes > 0) {
                numBytes = _stream.Read(arr, 0, arr.Length);
                string chunk = Encoding.ASCII.GetString(arr, 0, numBytes);
                data.Append(chunk);
            }

            return data.ToString();
        }
    }
}
