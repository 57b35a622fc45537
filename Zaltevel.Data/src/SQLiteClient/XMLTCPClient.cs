using System;
using System.Text;
using System.Xml;

namespace Zaltevel.Data.SQLiteClient {
    /// <summary>
    /// Speaks the XML service's protocol: parameters go ahead of the query they belong to, and
    /// each query is answered by one &lt;result&gt; element.
    /// </summary>
    public class XMLTCPClient : SimpleTCPClient {
        private XmlElement _result;

        /// <summary>
        /// The server's last reply: &lt;return&gt;, and &lt;returnedData&gt; or &lt;reason&gt;.
        /// </summary>
        public XmlElement Result {
            get { return _result; }
        }

        public bool SendParameter(string value) {
            return Write(String.Format("<parameter>{0}</parameter>", value));
        }

        /// <summary>
        /// Sends the query and waits for the whole reply; true when the server answers OK. A
        /// connection that closes before the reply ends gives false.
        /// </summary>
        public bool SendCommand(string command) {
            _result = null;
            if (!Write(String.Format("<query>{0}</query>", command))) {
                return false;
            }

            StringBuilder reply = new StringBuilder();
            byte[] arr = new byte[256];
            while (!reply.ToString().EndsWith("</result>")) {
                int numBytes = _stream.Read(arr, 0, arr.Length);
                if (numBytes < 1) {
                    return false;
                }
                reply.Append(Encoding.ASCII.GetString(arr, 0, numBytes));
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(reply.ToString());
            _result = doc.DocumentElement;
            return _result["return"].InnerText == "OK";
        }
    }
}
