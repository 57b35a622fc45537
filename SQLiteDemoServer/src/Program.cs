/*
 * Configures log4net from log4net.xml in the working directory, sets the database folder, then
 * starts two TCP servers: port 1234 handled by SQLiteService and port 1235 by SQLiteServicePlain.
 */
using System;
using Zaltevel.Net.TCPService;
using Zaltevel.Data.SQLite;

namespace SQLiteDemoServer
{
	class Program
	{
		static void Main(string[] args)
		{
			//some stuff for logging
			string log4net_filePath = Environment.CurrentDirectory + @"\log4net.xml";
			Uri log4net_Uri = new Uri(log4net_filePath);
			log4net.Config.XmlConfigurator.Configure(log4net_Uri);

			//Set the folder where Databases are stored
			Global.DatabasePath = "Databases" + System.IO.Path.DirectorySeparatorChar;
			Console.WriteLine("Database location set to " + Global.DatabasePath);

			Console.WriteLine("Starting the SQLite Service ... ");
			TCPServer server = new TCPServer(1234, typeof(SQLiteService));
			server.Start();
			Console.WriteLine("Done");

			Console.WriteLine("Starting the Plain Text SQLite Service ...");
			TCPServer plain_server = new TCPServer(1235, typeof(SQLiteServicePlain));
			plain_server.Start();
			Console.WriteLine("Done");

			Console.WriteLine("\r\nReady for connection");

			// Keys are read and discarded forever, keeping Main from returning while the servers
			// run; the process ends only when killed.
			while (true)
				Console.ReadKey();

		}
	}
}
