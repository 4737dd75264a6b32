#region Namespaces

using Newtonsoft.Json;
using DB = telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.ShareData;

#endregion

namespace telviRo.Repository.Store
{
	/// <summary>
	/// Handler for store-level data and for switching the server between its normal database and a
	/// demo copy.
	/// </summary>
	public class StoreDataRepository
	{
		private ResponseBuilder ResponseBuilder { get; set; }
		public string Data { get; set; }
		public string Key { get; set; }
		public string Token { get; set; }
		public string UserId { get; set; }
		public string Router { get; set; }
		public string Parameters { get; set; }
		public string Recall { get; set; }
		public bool IsLogin { get; set; }
		public string StationId { get; set; }
		public List<string> IgnoreLogin { get; set; } = new List<string>();
		
		public StoreDataRepository(RequestModel request)
		{
			if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
				throw new InvalidOperationException("Login Failed");
		
			Data = request.Body?.ToString();
			Key = request.Key;
			Token = request.Token;
			Router = request.Router;
			Parameters = request.Parameters;
			UserId = request.UserId;
			StationId = request.StationId ?? string.Empty;
		
			ResponseBuilder = new ResponseBuilder();
			ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
		}

		public string GetStore()
		{
			return ResponseBuilder.WithRouter(Router).Success(StoreCache.StoreInformation);
		}

		public string StoreModeSwitch()
		{
			// New random switch code
			string switchCode = HelperFunctions.GenerateRandomString(6);
			// In seconds. The switch code is returned to the caller with this lifetime and is
			// stored in Redis under the same expiry.
			int expireTime = 120;

			var response = new { value = switchCode, expired = expireTime };
			
			// store to redis
			DB.CSRedisORM.DB.Set("Switch_Mode_Code", switchCode, expireTime);
		
			var result = JsonConvert.SerializeObject(response);
			
			return ResponseBuilder.WithRouter(Router).Success(result);
		}

		/// <summary>
		/// Only the master server acts; any other server always gets an empty string. The code must
		/// match the one stored by StoreModeSwitch before it expires.
		/// </summary>
		public string SetDemoMode(string code = null)
		{
			string checkCode = DB.CSRedisORM.DB.Get("Switch_Mode_Code");
			
			if (StoreCache.IsMasterServer)
			{
				// A missing or mismatched code throws before the try block, so it is not turned
				// into an error response.
				if (checkCode == null || code != checkCode) throw new Exception("Code Not Match");
				
				// from database
				string sourceDb = "melravia_retail";
				// to database
				string targetDb = sourceDb + "_demo";
				
				// The Redis key demomoderetail toggles the mode. When it is absent or "0" the demo
				// database is built; any other value drops it.
				string checkMode = DB.CSRedisORM.DB.Get("demomoderetail");

				try
				{
					if (checkMode == null || checkMode == "0")
					{
						var tables = DB.MySqlORM.DB.DbFirst.GetTablesByDatabase(sourceDb);

						// CREATE
						DB.MySqlORM.DB.Ado.ExecuteNonQuery("CREATE DATABASE IF NOT EXISTS " + targetDb + ";");

						foreach (var tableName in tables)
						{
							var createTableSqlResult = DB.MySqlORM.DB.Ado.ExecuteDataTable($"SHOW CREATE TABLE `{sourceDb}`.`{tableName.Name}`;");

							if (createTableSqlResult.Rows.Count == 0)
							{
								Console.WriteLine($"无法获取表 {tableName.Name} 的创建语句");
								continue;
							}

							string createTableSql = createTableSqlResult.Rows[0]["Create Table"].ToString();

							createTableSql = createTableSql.Replace("CREATE TABLE `" + tableName.Name + "`",
								$"CREATE TABLE `{targetDb}`.`{tableName.Name}`");
							
							// Each copied table is dropped and recreated from the source
							// definition, so repeated switches start from a fresh schema.
							DB.MySqlORM.DB.Ado.ExecuteNonQuery($"DROP TABLE IF EXISTS `{targetDb}`.`{tableName.Name}`;");
							DB.MySqlORM.DB.Ado.ExecuteNonQuery(createTableSql);
							
							string insertSql;

							// Language tables are copied whole so translations stay complete.
							// Every other table keeps at most 200 rows.
							if (tableName.Name == "system_languages" || tableName.Name == "system_language_dictionaries" || tableName.Name == "menu_language")
							{
								insertSql =  $"INSERT INTO `{targetDb}`.`{tableName.Name}` SELECT * FROM `{sourceDb}`.`{tableName.Name}`;";
							}
							else
							{
								insertSql =  $"INSERT INTO `{targetDb}`.`{tableName.Name}` SELECT * FROM `{sourceDb}`.`{tableName.Name}` LIMIT 200;";
							}

							DB.MySqlORM.DB.Ado.ExecuteNonQuery(insertSql);
						}
						
						// An expiry of -1 keeps the mode flag with no timeout.
						DB.CSRedisORM.DB.Set("demomoderetail", "1", -1);
						StoreCache.StoreMode = "1";
						
						var response = new { database = targetDb };
						
						string queryDB = "USE `" + targetDb + "`;";
						
						DB.MySqlORM.DB.Transaction(() =>
						{
							DB.MySqlORM.DB.Ado.ExecuteNonQuery(queryDB);

							// Upserts setting_parameters row id 100 in the demo database so the
							// DemoMode setting exists there.
							string queryInsertRouterSql = @"
						INSERT INTO `setting_parameters` (`id`, `title`, `type`, `section`, `key`, `sort`, `status`) 
						VALUES ('100', 'Demo Mode', '1', 'SETTING', 'DemoMode', '0', 1) 
						ON DUPLICATE KEY UPDATE `title`='Demo Mode', `type`='1', `section`='SETTING', `key`='DemoMode', `sort`='0', `status`='1';
						";			
							DB.MySqlORM.DB.Ado.ExecuteNonQuery(queryInsertRouterSql);
						});
						
						string result = JsonConvert.SerializeObject(response);
						
						return ResponseBuilder.WithRouter(Router).Success(result);
					}
					else
					{
						// DELETE
						DB.MySqlORM.DB.Transaction(() =>
						{
							DB.MySqlORM.DB.Ado.ExecuteNonQuery("DROP DATABASE IF EXISTS " + targetDb + ";");
							string query = "USE `" + sourceDb + "`;";
							DB.MySqlORM.DB.Ado.ExecuteNonQuery(query);
						});
						
						// Blocks the request thread for 20 seconds. The flag and StoreMode are
						// reset to "0" only after this pause.
						Thread.Sleep(TimeSpan.FromSeconds(20));
						
						DB.CSRedisORM.DB.Set("demomoderetail", "0", -1);
						StoreCache.StoreMode = "0";
						
						var response = new { message = "table deleted" };
						
						string result = JsonConvert.SerializeObject(response);
						
						return ResponseBuilder.WithRouter(Router).Success(result);
					}
				}
				catch (Exception e)
				{
					return ResponseBuilder.WithRouter(Router).Error(e.Message);
				}
			}

			return string.Empty;
		}
	}
}
