// Stand-in for Microsoft SQL Server, which cannot run here: a small TDS server that Mono's
// System.Data.SqlClient talks to, keeping each database in a SQLite file (Mono.Data.Sqlite).
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStub
{
    /// <summary>
    /// Entry point: reads the settings, listens on the address and port, one thread per connection.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // appSettings of SqlServerStub.exe.config, each overridable by a "Name=value" argument.
            NameValueCollection settings = new NameValueCollection(ConfigurationManager.AppSettings);
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                if (eq > 0)
                {
                    settings[arg.Substring(0, eq)] = arg.Substring(eq + 1);
                }
            }

            string dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings["DataFolder"] ?? "data");
            Directory.CreateDirectory(dataFolder);
            SqliteFunction.RegisterFunction(typeof(DateTimeFunction));
            SqliteFunction.RegisterFunction(typeof(DateTimeCollation));

            TcpListener listener = new TcpListener(IPAddress.Parse(settings["Address"] ?? "127.0.0.1"), int.Parse(settings["Port"] ?? "1433"));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on {0}, data in {1}", listener.LocalEndpoint, dataFolder);
            int spid = 50;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                TdsSession session = new TdsSession(client, ++spid, dataFolder, settings["Login"], settings["Password"]);
                Thread thread = new Thread(session.Run);
                thread.IsBackground = true;
                thread.Start();
            }
        }
    }
}
