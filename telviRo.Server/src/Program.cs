/*
 * Runs the server process. It reads settings from an INI file, makes sure the MySQL database
 * exists, checks the store connections, loads platform settings into shared caches and starts
 * background jobs on a one-minute timer. It then serves WebSocket clients, handing each text
 * message to CoreFactory as a JSON RequestModel and sending the reply to the caller or to all
 * sessions. The process blocks until Ctrl+C or process exit, stops the server and returns 0; a
 * failed database connection returns 1 before anything is served.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using NetCoreServer;
using MySqlConnector;
using Newtonsoft.Json;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Core;
using telviRo.Model;
using telviRo.Repository;
using telviRo.ShareData;

namespace telviRo.Server
{
    public class Program
    {
        public static int Main(string[] args)
        {
            // An optional first argument points to a different INI file and must be set before any
            // value is read.
            if (args.Length > 0)
                INIFileHelper.FilePath = args[0];
            // A missing or non-numeric Port falls back to 8888.
            var port = int.TryParse(INIFileHelper.IniReadValue("SERVER", "Port"), out var p) ? p : 8888;
            // Runs before the connection check below, so the configured database exists by the
            // time that check runs.
            CreateDatabase();

            if (MySqlORM.DB == null || !SharedCache.IsMySQLConnected)
            {
                LogRecorder.WriteLog("Database is disconnected");
                return 1;
            }
            CSRedisORM.DB.Ping();
            SharedCache.PlatformMessageUrl = INIFileHelper.IniReadValue("REMOTESERVER", "Message");
            SharedCache.PlatformStoreId = INIFileHelper.IniReadValue("SETTING", "StoreId");
            SharedCache.PlatformStoreMid = INIFileHelper.IniReadValue("SETTING", "StoreMid");
            var initial = new InitialRepository();
            SharedCache.IsInited = true;
            // Any value other than "0" makes this the main server.
            var isMainServer = INIFileHelper.IniReadValue("SERVER", "MainServer") != "0";
            StoreCache.IsMasterServer = isMainServer;
            // The timer fires at once and then every minute. The using declaration keeps it
            // referenced, and so running, until Main returns.
            using var timer = new Timer(_ =>
            {
                initial.RestTicket(isMainServer);
                initial.StartAutoSync(isMainServer);
                initial.StartAutoBatch(isMainServer);
            }, null, TimeSpan.Zero, TimeSpan.FromMinutes(1));

            var server = new CoreServer(IPAddress.Any, port);
            server.Start();
            Console.WriteLine($"telviRo server listening on ws://0.0.0.0:{server.Port}/");

            var stop = new ManualResetEventSlim();
            // Setting Cancel stops Ctrl+C from ending the process at once, so the server is
            // stopped in order below.
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
            server.Stop();
            return 0;
        }

        private static void CreateDatabase()
        {
            // Empty settings fall back to local defaults; Password has no default and is read as
            // is.
            string Read(string key, string defaultValue)
            {
                var value = INIFileHelper.IniReadValue("MYSQL", key);
                return string.IsNullOrEmpty(value) ? defaultValue : value;
            }
            // No database is named in the connection, so it can open before the database exists.
            var builder = new MySqlConnectionStringBuilder
            {
                Server = Read("Server", "127.0.0.1"),
                Port = uint.Parse(Read("Port", "3306")),
                UserID = Read("User", "root"),
                Password = INIFileHelper.IniReadValue("MYSQL", "Password"),
            };
            using (var connection = new MySqlConnection(builder.ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $"CREATE DATABASE IF NOT EXISTS `{Read("Database", "melravia_retail")}` CHARACTER SET utf8mb4";
                    command.ExecuteNonQuery();
                }
            }
        }
    }

    public class CoreServer : WsServer
    {
        public CoreServer(IPAddress address, int port) : base(address, port)
        {
        }

        /// <summary>
        /// Each connection gets its own CoreSession.
        /// </summary>
        protected override WsSession CreateSession()
        {
            return new CoreSession(this);
        }
    }

    public class CoreSession : WsSession
    {
        public CoreSession(WsServer server) : base(server)
        {
        }

        /// <summary>
        /// Each frame's bytes are decoded as UTF-8 and parsed as one RequestModel.
        /// </summary>
        protected override void OnWsReceived(byte[] buffer, long offset, long size)
        {
            string body;
            try
            {
                var request = JsonConvert.DeserializeObject<RequestModel>(Encoding.UTF8.GetString(buffer, (int)offset, (int)size));
                // SendText is passed in so the handler can also push messages to this client
                // directly.
                var response = new CoreFactory().Run(request, SendText);
                // A null Body means nothing is sent back.
                if (response.Body == null)
                    return;
                // A multicast reply goes to every connected session, not only the sender.
                if (response.IsMulticast)
                {
                    Server.MulticastText(response.Body);
                    return;
                }
                body = response.Body;
            }
            catch (Exception ex)
            {
                // Any exception, including bad JSON, becomes an error reply sent only to this
                // client.
                body = new telviRo.Repository.Common.ResponseBuilder().Error(ex.Message);
            }
            SendText(body);
        }
    }
}
