/*
 * Sets up the server once for the "Server" collection and handles test requests in-process. The
 * constructor drops and recreates telviro_test on local MySQL, constructs InitialRepository, then
 * sets SharedCache.IsInited. Call wraps its arguments in a RequestModel, runs it through a new
 * CoreFactory and parses the reply body as JSON.
 */
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using telviRo.Core;
using telviRo.Model;
using telviRo.Repository;
using telviRo.ShareData;
using Xunit;

namespace Server.Tests
{
    // The server as its start sets it going: an empty database, InitialRepository, then requests through CoreFactory.
    public class ServerFixture
    {
        public ServerFixture()
        {
            // The connection string names no database, because the test database is dropped and
            // created here.
            using (var connection = new MySqlConnection("Server=127.0.0.1;Port=3306;User ID=telviro;Password=telviro"))
            {
                connection.Open();
                new MySqlCommand("DROP DATABASE IF EXISTS telviro_test; CREATE DATABASE telviro_test CHARACTER SET utf8mb4", connection).ExecuteNonQuery();
            }
            new InitialRepository();
            SharedCache.IsInited = true;
        }

        public static JObject Call(string key, string method, object body = null, string parameters = null, string token = null, string stationId = null)
        {
            var request = new RequestModel
            {
                Key = key,
                Method = method,
                Body = body as string ?? (body == null ? null : JsonConvert.SerializeObject(body)),
                Parameters = parameters,
                Token = token,
                StationId = stationId
            };
            // The send callback discards messages and returns 0; StoreTests uses its own Run when
            // messages matter.
            return JObject.Parse(new CoreFactory().Run(request, message => 0).Body);
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
