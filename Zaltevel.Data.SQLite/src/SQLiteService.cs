namespace Zaltevel.Data.SQLite
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Net.Sockets;
    using System.IO;
    using System.Text;
    using System.Xml;

    using log4net;
    using Zaltevel.Net.TCPService;


    /// <summary>
    /// Plain-text protocol in which each reply is a block of lines whose last line starts with OK
    /// or FAIL, and select and table rows are streamed ahead of that line.
    /// </summary>
    public class SQLiteServicePlain : TCPServiceBase
    {
        /// <summary>
        /// Holds received text not yet consumed; it may keep a partial command until its ";\r\n"
        /// terminator arrives.
        /// </summary>
        StringBuilder _content = new StringBuilder();
        SQLiteConnection _conn = new SQLiteConnection();
        string _host = "";

        static readonly ILog logger = LogManager.GetLogger(typeof(SQLiteServicePlain));

        public SQLiteServicePlain(Socket client) : base(client)
        {
            _host = client.RemoteEndPoint.ToString();

            logger.Debug("Connection from " + _host);

            // The banner ends with an OK line, the same terminator clients see after every command
            // reply.
            this.Send("SQLITE Server v1.2\r\n");
            this.Send("Copyright 2007 Jane Doe - http://www.sqlserver.example\r\nOK\r\n");
        }
        /// <summary>
        /// Runs only when the garbage collector finalizes the object, so the message can appear
        /// well after the socket has closed.
        /// </summary>
        ~SQLiteServicePlain()
        {
            Console.WriteLine("Connection closed to " + _host);
        }
        /// <summary>
        /// Lists each .sdb file in Global.DatabasePath without its extension, one per line, then
        /// OK; for example shop.sdb yields "shop\r\nOK\r\n".
        /// </summary>
        protected string ListDatabases()
        {
            string[] files = Directory.GetFiles(Global.DatabasePath, "*.sdb");

            string result = "";
            foreach (string file in files)
            {
                string str = Path.GetFileName(file);
                str = str.Replace(".sdb", "");

                result += str + "\r\n";
            }

            result += "OK\r\n";
            return result;
        }
        /// <summary>
        /// Reads table names from sqlite_master on the current database and sends each name as its
        /// own line as soon as it is read. The count line it returns is sent by the caller
        /// afterwards, so it comes last, and any exception becomes a single FAIL line.
        /// </summary>
        protected string ListTables()
        {
            try
            {
                SQLiteCommand cmd = new SQLiteCommand(_conn);

                cmd.CommandText = "SELECT name FROM sqlite_master where type=\"table\";";

                System.Data.Common.DbDataReader reader = cmd.ExecuteReader();

                int count = 0;

                while (reader.Read())
                {
                    if (reader.FieldCount > 0)
                    {

                        object value = reader.GetValue(0);
                        string str = "NULL";
                        if (value != null)
                        {
                            str = value.ToString();
                        }
                        this.Send(string.Format("{0}\r\n", str));
                        count++;
                    }
                }
                reader.Close();

                return string.Format("OK - {0} Rows returned\r\n", count);
            }
            catch (Exception e)
            {
                return "FAIL - " + e.Message + "\r\n";
            }
        }
        /// <summary>
        /// Handles the commands the server answers itself, matched on the lowered text. An empty
        /// return means the text is not one of them and should go to SQLite.
        /// </summary>
        protected string ProcessCustomCommands(string cmd)
        {
            string lCmd = cmd.ToLower();
            if (lCmd.StartsWith("use "))
            {
                return ExecuteUse(cmd);

            }
            else if (lCmd.StartsWith("quit;"))
            {
                this.CloseConnection();
                _conn.Close();
                return "OK\r\n";
            }
            else if (lCmd == "show tables;")
            {
                return ListTables();
            }
            else if (lCmd == "show databases;")
            {
                return ListDatabases();
            }

            return "";

        }
        /// <summary>
        /// Custom commands are tried first, so text like "show tables;" never reaches SQLite.
        /// Everything else splits into select, whose rows are streamed, and non-query statements.
        /// </summary>
        protected string ProcessCommand(string cmd)
        {
            logger.DebugFormat("{0}:{1}", _host, cmd);

            string str = ProcessCustomCommands(cmd);
            if (str.Length > 0)
            {
                return str;
            }

            if (IsSelect(cmd))
            {
                return ExecuteSelect(cmd);
            }
            else
            {
                return ExecuteCommand(cmd);
            }

        }

        /// <summary>
        /// Expects the full command including its trailing semicolon. Substring(4, Length - 5)
        /// drops "use " and the last character, so "use shop;" (9 chars) gives Substring(4, 4) =
        /// "shop". The name must resolve inside the database folder before the connection is
        /// reopened on the matching .sdb file.
        /// </summary>
        protected string ExecuteUse(string cmd)
        {
            
            cmd = cmd.Substring(4, cmd.Length - 5);

            cmd = cmd.Replace("\r\n", "");

            if (cmd.Length == 0)
                return "Fail - No Database Specified.  Try \"use example\"\r\n";

            if (!IsInDatabaseFolder(cmd))
                return "FAIL - Invalid Database Name\r\n";

            if (_conn.State == ConnectionState.Open)
            {
                string newConStr = Path.Combine(Global.DatabasePath, cmd + ".sdb");
                _conn.Close();
                _conn.ConnectionString = newConStr;
                _conn.Open();

                if (_conn.State == ConnectionState.Open)
                {
                    return "OK\r\n";
                }
            }
            else
            {
                string newConStr = Path.Combine(Global.DatabasePath, cmd + ".sdb");
                _conn.ConnectionString = newConStr;
                _conn.Open();
                if (_conn.State == ConnectionState.Open)
                {
                    return "OK\r\n";
                }
            }
            // Reached only when Open returns without leaving the connection open.
            return "FAIL - Unknown error\r\n";
        }

        /// <summary>
        /// Resolves the database folder and the requested file to absolute paths and accepts the
        /// name only if the file path starts with the folder path, ignoring case. The separator
        /// appended to baseDir keeps a sibling folder such as Databases2 from matching the prefix
        /// Databases. A name like "../x" resolves outside and is rejected, and a name that makes
        /// path resolution throw also returns false.
        /// </summary>
        private static bool IsInDatabaseFolder(string name)
        {
            try
            {
                string baseDir = Path.GetFullPath(string.IsNullOrEmpty(Global.DatabasePath) ? "." : Global.DatabasePath);
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseDir += Path.DirectorySeparatorChar;
                string file = Path.GetFullPath(Path.Combine(Global.DatabasePath, name + ".sdb"));
                return file.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a header line of name(type) pairs, one per column and tab-separated, then one
        /// tab-separated line per row; a row (1, "a") goes out as "1\ta\t\r\n". It returns the OK
        /// line with the row count for the caller to send last.
        /// </summary>
        protected string ExecuteSelect(string cmd)
        {
            try
            {
 
                SQLiteCommand select = new SQLiteCommand(_conn);
                select.CommandText = cmd;

                System.Data.Common.DbDataReader reader = select.ExecuteReader();

                int i = 0;

                for (i = 0; i < reader.FieldCount; i++)
                {
                    string sName = reader.GetName(i);
                    Type t = reader.GetFieldType(i);

                    this.Send(string.Format("{0}({1})\t", sName, t.ToString()));
                }

                this.Send("\r\n");

                int count = 0;
                // If reading fails midway, the rows already sent stay sent and the FAIL line
                // follows them.
                while (reader.Read())
                {
                    if (reader.FieldCount > 0)
                    {
                        for (int j = 0; j < reader.FieldCount; j++)
                        {

                            object value = reader.GetValue(j);
                            string str = "NULL";
                            if (value != null)
                            {
                                str = value.ToString();

                            }
                            this.Send(string.Format("{0}\t", str));
                        }
                        this.Send("\r\n");
                        count++;
                    }
                }
                reader.Close();

                return string.Format("OK - {0} Rows returned\r\n", count);

            }
            catch (Exception e)
            {
                return "FAIL - "+e.Message+"\r\n";
            }
        }


        /// <summary>
        /// The ExecuteNonQuery result is read as an SQLITE_ERROR code. Only SQLITE_DONE yields OK;
        /// any other value is turned into text by SQLiteException.GetErrorText.
        /// </summary>
        protected string ExecuteCommand(string sql)
        {
            try
            {
                System.Data.Common.DbCommand cmd = new SQLiteCommand(_conn);
          
                cmd.CommandText = sql;
                int r = cmd.ExecuteNonQuery();

                SQLITE_ERROR err = (SQLITE_ERROR)r;

                if (err == SQLITE_ERROR.SQLITE_DONE)
                {
                    return "OK\r\n";
                }
                else
                {
                    string errorText = SQLiteException.GetErrorText(r);

                    return "FAIL - " + errorText + "\r\n";
                }

            }
            catch (Exception e)
            {
                return "FAIL - "+e.Message+"\r\n";
            }

        }

        /// <summary>
        /// Returns true only for text longer than six characters whose first six are SELECT in any
        /// case. Leading spaces or a comment before SELECT send the statement to ExecuteCommand
        /// instead.
        /// </summary>
        protected bool IsSelect(string str)
        {
            if (str.Length > 6)
            {
                string cmd = str.Substring(0, 6);
                if (cmd.ToUpper() == "SELECT")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the text up to and including the first ';' that is directly followed by "\r\n",
        /// and leaves that "\r\n" for TrimStart to strip from the next command. With "use
        /// a;\r\nshow tables;\r\n", the first call returns "use a;" and the second returns "show
        /// tables;". It returns "" while no terminator has arrived, so a partial command waits for
        /// more data.
        /// </summary>
        protected string GetNextCommand()
        {
            if (_content.Length > 0)
            {
                string str = _content.ToString();

                int index = str.IndexOf(";\r\n");
                if (index > -1)
                {
                    string cmd = str.Substring(0, index + 1);

                    _content.Remove(0, index + 1);
                    return cmd.TrimStart('\r', '\n');
                }


            }

            return "";
        }
    
        /// <summary>
        /// Each complete command is processed and its reply sent before the next is taken, so
        /// replies stay in request order. The loop stops at the first "" returned by
        /// GetNextCommand.
        /// </summary>
        public override void OnDataReceived(string str)
        {
            _content.Append(str);


            if (_content.Length > 0)
            {

                for (string command = this.GetNextCommand(); command.Length > 0; command = this.GetNextCommand())
                {
                    if (command.Length > 0)
                    {

                        string response = this.ProcessCommand(command);
                        this.Send(response);

                    }
                }

            }

        }

    }

    /// <summary>
    /// XML protocol in which every reply is a &lt;result&gt; element carrying return and, when
    /// non-empty, returnedData, reason and comment.
    /// </summary>
    public class SQLiteService : TCPServiceBase
    {
       

        protected const string ResultTag = "result";
        protected const string ReturnTag = "return";
        protected const string ReturnDataTag = "returnedData";
        protected const string ReasonTag = "reason";
        protected const string CommentTag = "comment";
        protected const string OK = "OK";
        protected const string FAIL = "FAIL";


        protected const string QUERYSTART = "<query>";
        protected const string QUERYEND = "</query>";

        protected const string PARAMETERSTART = "<parameter>";
        protected const string PARAMETEREND = "</parameter>";

        /// <summary>
        /// Command that collects parameters for the next non-select statement; it is created lazily
        /// through CurrentCommand.
        /// </summary>
        SQLiteCommand _cmd;

        string _host = "";

        SQLiteConnection _conn = new SQLiteConnection();

        string _buffer = "";

        protected enum COMMANDTYPE
        {
            PARAMETER,
            QUERY,
            NONE
        }

        static readonly ILog logger = LogManager.GetLogger(typeof(SQLiteService));

        public SQLiteService(Socket client) : base(client)
        {
            _host = client.RemoteEndPoint.ToString();

            logger.Debug("Connection from " + _host);
        }

        /// <summary>
        /// Getting creates a command on _conn when none is held. Setting null makes the next get
        /// start a new one, which leaves behind any parameters added to the old one.
        /// </summary>
        public SQLiteCommand CurrentCommand
        {
            set
            {
                _cmd = value;
            }
            get
            {
                if (_cmd == null)
                {
                    _cmd = new SQLiteCommand(_conn);
                }
                return _cmd;
            }
        }

        protected string BuildReturn(string data)
        {
            return string.Format("<{0}>{1}</{0}>", ReturnTag, data);
        }
        /// <summary>
        /// An empty string omits the element entirely, as in BuildReason and BuildComment, so
        /// absent fields leave no empty tags.
        /// </summary>
        protected string BuildReturnedData(string data)
        {
            if (data == "")
                return "";

            return string.Format("<{0}>{1}</{0}>", ReturnDataTag, data);

        }
        protected string BuildReason(string reason)
        {
            if (reason == "")
                return "";

            return string.Format("<{0}>{1}</{0}>", ReasonTag, reason);
        }

        protected string BuildComment(string comment)
        {
            if (comment == "")
                return "";

            return string.Format("<{0}>{1}</{0}>", CommentTag, comment);
        }

        protected string BuildResponse(string ret, string returnedData, string reason, string comment)
        {
            return string.Format("<{0}>{1}{2}{3}{4}</{0}>", ResultTag, BuildReturn(ret), BuildReturnedData(returnedData), BuildReason(reason), BuildComment(comment));
        }
        protected string BuildResponse(string ret, string reason, string comment)
        {
            return string.Format("<{0}>{1}{2}{3}</{0}>", ResultTag, BuildReturn(ret), BuildReason(reason), BuildComment(comment));
        }
        /// <summary>
        /// For example, BuildResponse("FAIL", "Invalid Database Name") gives
        /// "&lt;result&gt;&lt;return&gt;FAIL&lt;/return&gt;&lt;reason&gt;Invalid Database
        /// Name&lt;/reason&gt;&lt;/result&gt;".
        /// </summary>
        protected string BuildResponse(string ret, string reason)
        {
            return string.Format("<{0}>{1}{2}</{0}>", ResultTag, BuildReturn(ret), BuildReason(reason));
        }
        protected string BuildResponse(string ret)
        {
            return string.Format("<{0}>{1}</{0}>", ResultTag, BuildReturn(ret));
        }

        /// <summary>
        /// These prefix checks are case-sensitive, unlike those in the plain service. Anything that
        /// is not use, quit, show databases or a select goes to ExecuteCommand; quit returns "",
        /// which the caller still passes to Send.
        /// </summary>
        protected string ProcessCommand(string cmd)
        {
            logger.DebugFormat("{0}:{1}", _host, cmd);

            if (cmd.StartsWith("use "))
            {       
                return ExecuteUse(cmd);
            }
            else if (cmd.StartsWith("quit"))
            {
                this.CloseConnection();
                _conn.Close();
                return "";

            }
            else if (cmd.StartsWith("show databases"))
            {
                return ExecuteShowDatabases();
            }
            else if (IsSelect(cmd))
            {
                return ExecuteSelect(cmd);
            }
            else
            {
                return ExecuteCommand(cmd);
            }


        }

        /// <summary>
        /// Substring(4, Length - 5) drops "use " and the final character, so "use shop;" gives
        /// "shop" while "use shop" gives "sho". The query text is therefore expected to end with a
        /// terminator such as ';'.
        /// </summary>
        protected string ExecuteUse(string cmd)
        {
            logger.DebugFormat(cmd);
            
            cmd = cmd.Substring(4, cmd.Length - 5);

            cmd = cmd.Replace("\r\n", "");

            if (cmd.Length == 0)
                return BuildResponse(SQLiteService.FAIL, "No Database Specified.  Try \"use example\"", "");

            if (!IsInDatabaseFolder(cmd))
                return BuildResponse(SQLiteService.FAIL, "Invalid Database Name");

            if (_conn.State == ConnectionState.Open)
            {

                string newConStr = Path.Combine(Global.DatabasePath, cmd + ".sdb");
                logger.DebugFormat("Database already open, db requested ({0})", cmd);
                _conn.Close();
                _conn.ConnectionString = newConStr;
                logger.Debug("Opening DB");
                _conn.Open();

                if (_conn.State == ConnectionState.Open)
                {
                    logger.Debug("Database Opened");
                    return BuildResponse(OK);
                }
            }
            else
            {
                string newConStr = Path.Combine(Global.DatabasePath, cmd + ".sdb");
                _conn.ConnectionString = newConStr;
                _conn.Open();
                if (_conn.State == ConnectionState.Open)
                {
                    logger.DebugFormat("Database open ({0})", cmd);
                    return BuildResponse(OK);
                }
            }
            return BuildResponse(SQLiteService.FAIL, "Unknown Error");
        }

        /// <summary>
        /// Applies the same check as the plain service: the absolute path of name.sdb must start
        /// with the database folder plus a separator, ignoring case, and resolution errors count as
        /// outside.
        /// </summary>
        private static bool IsInDatabaseFolder(string name)
        {
            try
            {
                string baseDir = Path.GetFullPath(string.IsNullOrEmpty(Global.DatabasePath) ? "." : Global.DatabasePath);
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseDir += Path.DirectorySeparatorChar;
                string file = Path.GetFullPath(Path.Combine(Global.DatabasePath, name + ".sdb"));
                return file.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Fills a DataSet through a data adapter built on its own command, so parameters held by
        /// CurrentCommand are not applied here. The tables come back as XML inside returnedData.
        /// </summary>
        protected string ExecuteSelect(string cmd)
        {
            try
            {
                logger.DebugFormat("Creating command for {0}", cmd);
               
                SQLiteDataAdapter daSQL = new SQLiteDataAdapter(cmd, _conn);
                DataSet dsSQL = new DataSet();

               
                daSQL.Fill(dsSQL);

                logger.DebugFormat("Dataset filled");
                string xml = ConvertDataSetToXML(dsSQL);

                logger.DebugFormat("Results converted to XML");
                
                return BuildResponse(OK, xml, "", "");

            }
            catch (Exception e)
            {
                return BuildResponse(SQLiteService.FAIL, e.Message);
            }
        }

        /// <summary>
        /// Builds a one-column DBName table holding each .sdb file name without its extension and
        /// returns it as XML, so clients can read it like a select result.
        /// </summary>
        protected string ExecuteShowDatabases()
        {
            try
            {
                DataSet dsDBs = new DataSet();
                DataTable dtDBs = dsDBs.Tables.Add();

                dtDBs.Columns.Add("DBName");

                string[] files = Directory.GetFiles(Global.DatabasePath, "*.sdb");

                foreach (string file in files)
                {
                    dtDBs.Rows.Add(new object[]{Path.GetFileNameWithoutExtension(file)});
                }

                string xml = ConvertDataSetToXML(dsDBs);

                return BuildResponse(SQLiteService.OK, xml, "", "");

            }
            catch (Exception e)
            {
                return BuildResponse(SQLiteService.FAIL, e.Message);
            }



        }


        /// <summary>
        /// Parses XML into a DataSet with the resolver disabled, so external references in the
        /// document are not fetched. Any parse error returns null instead of throwing.
        /// </summary>
        public DataSet ConvertXMLToDataSet(string xmlData)
        {
            StringReader stream = null;
            XmlTextReader reader = null;
            try
            {
                DataSet xmlDS = new DataSet();
                stream = new StringReader(xmlData);
                reader = new XmlTextReader(stream);
                reader.XmlResolver = null;
                xmlDS.ReadXml(reader);
                return xmlDS;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Writes the DataSet as UTF-16 little-endian without a byte order mark, then decodes those
        /// bytes with the matching default UnicodeEncoding and trims them. Any failure returns an
        /// empty string, which BuildReturnedData then leaves out of the reply.
        /// </summary>
        public string ConvertDataSetToXML(DataSet xmlDS)
        {
            MemoryStream stream = null;
            XmlTextWriter writer = null;
            try
            {
                stream = new MemoryStream();
                writer = new XmlTextWriter(stream, new UnicodeEncoding(false, false));
                xmlDS.WriteXml(writer);
                int count = (int)stream.Length;
                byte[] arr = new byte[count];
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(arr, 0, count);

                UnicodeEncoding utf = new UnicodeEncoding();
                return utf.GetString(arr).Trim();
            }
            catch
            {
                return String.Empty;
            }
            finally
            {
                if (writer != null) writer.Close();
            }
        }


        /// <summary>
        /// Runs the statement on CurrentCommand so that parameters sent earlier go with it. The
        /// command is cleared on success and on exception, so the next statement starts without
        /// parameters.
        /// </summary>
        protected string ExecuteCommand(string sql)
        {

            try
            {
                CurrentCommand.CommandText = sql;
                int r = CurrentCommand.ExecuteNonQuery();
                CurrentCommand = null;

                SQLITE_ERROR err = (SQLITE_ERROR)r;

                if (err == SQLITE_ERROR.SQLITE_DONE)
                {
                    return BuildResponse(OK);
                }
                else
                {
                    string errorText = SQLiteException.GetErrorText(r);

                    return BuildResponse(SQLiteService.FAIL, errorText);
                }

            }
            catch (Exception e)
            {
                CurrentCommand = null;
                return BuildResponse(SQLiteService.FAIL, e.Message);
            }

        }

        protected bool IsSelect(string str)
        {
            if (str.Length > 6)
            {
                string cmd = str.Substring(0, 6);
                if (cmd.ToUpper() == "SELECT")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A buffer under 15 characters, the length of "&lt;query&gt;&lt;/query&gt;" (7 + 8), is
        /// not searched. The end tag is searched from the start tag onward; when both are found,
        /// the text between them is returned and the buffer is cut through the end tag, which also
        /// drops any text before the start tag. For "&lt;query&gt;use a;&lt;/query&gt;", the start
        /// moves to 7 and the end is at 13, so "use a;" is returned and all 21 characters are
        /// removed. An empty element returns "" but is still removed.
        /// </summary>
        private string ParseRequest(string startTag, string endTag)
        {
            if (_buffer.Length < 15)
                return "";

            string query = "";

            int queryStart = _buffer.IndexOf(startTag);

            int searchStart = Math.Max(0, queryStart);

            int queryEnd = _buffer.IndexOf(endTag, searchStart);

            if ((queryStart > -1) && (queryEnd > -1))
            {
                queryStart = queryStart + startTag.Length;

                int len = queryEnd - queryStart;
                query = _buffer.Substring(queryStart, len);

                _buffer = _buffer.Remove(0, queryStart + len + endTag.Length);

            }

            return query;
        }

        /// <summary>
        /// Returns one element per call; NONE means no complete element is buffered yet.
        /// </summary>
        protected COMMANDTYPE GetNextCommand(out string command)
        {
            
            string param = "";
            // A parameter is parsed when no query start tag is buffered or the parameter tag comes
            // first. A missing parameter tag gives IndexOf -1, which passes the test, and
            // ParseRequest then returns "".
            int queryStart = _buffer.IndexOf(QUERYSTART);
            // A query that comes ahead of the parameter is taken first.
            if (queryStart < 0 || _buffer.IndexOf(PARAMETERSTART) < queryStart)
                param = ParseRequest(PARAMETERSTART, PARAMETEREND);

            if (param != "") 
            {
                command = param;
                return COMMANDTYPE.PARAMETER;
            }

            string cmd = ParseRequest(QUERYSTART, QUERYEND);

            if (cmd != "")
            {
                command = cmd;
                return COMMANDTYPE.QUERY;
            }

            command = "";
            return COMMANDTYPE.NONE;

        }



        /// <summary>
        /// Parameters accumulate on CurrentCommand until ExecuteCommand runs and clears it.
        /// </summary>
        protected void AddParameter(string p)
        {
            CurrentCommand.Parameters.Add(p);
        }


        /// <summary>
        /// Parameters are stored without any reply. Each query is processed and its reply sent
        /// before the next element is parsed, which keeps replies in request order.
        /// </summary>
        public override void OnDataReceived(string str)
        {
            _buffer = string.Format("{0}{1}", _buffer, str);


            if (_buffer.Length > 0)
            {
                string cmd = "";

                for (COMMANDTYPE type = GetNextCommand(out cmd) ; type != COMMANDTYPE.NONE; type = GetNextCommand(out cmd) )
                {
                    string response;
                    switch (type)
                    {
                        case COMMANDTYPE.QUERY:
                            
                            response = this.ProcessCommand(cmd);
                            

                            this.Send(response);
                            break;
                        case COMMANDTYPE.PARAMETER:
                            
                            this.AddParameter(cmd);
                            break;

                    }
                }

            }

        }
    }
}
