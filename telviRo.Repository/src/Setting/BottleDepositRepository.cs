/*
 * Serves read, write and delete requests for SettingBottleDeposit rows through the FreeSql MySQL
 * handle, one instance per request. The constructor copies the request's body, route and identity
 * fields and prepares a ResponseBuilder holding the recall and station values. Each method then
 * returns that builder's success or error string tagged with Router. Write methods read their
 * input from Data, so the request body must carry the JSON shape each one expects: a single
 * entity, or a list for sorting.
 */
#region Namespaces

using FreeSql;
using telviRo.Entity;
using DB = telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Repository.Common;
using telviRo.Model;

#endregion

namespace telviRo.Repository.Setting;

public class BottleDepositRepository
{

	private ResponseBuilder ResponseBuilder { get; set; }
	public string Data { get; set; }
	public string Key { get; set; }
	public string Token { get; set; }
	public string UserId { get; set; }
	public string Router { get; set; }
	public string Parameters { get; set; }
	public bool IsLogin { get; set; }
	public string StationId { get; set; }
	public List<string> IgnoreLogin { get; set; } = [];

	/// <summary>
	/// Every public method depends on the Data, Router and ResponseBuilder values set here.
	/// StationId and the recall value fall back to empty strings when the request leaves them null.
	/// </summary>
	public BottleDepositRepository(RequestModel request)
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

	public string GetOne(string id)
	{
		// ToOne yields null when no row matches id, which selects the error branch.
		SettingBottleDeposit response = DB.MySqlORM.DB.Select<SettingBottleDeposit>().Where(item => item.Id == id).ToOne();
		
		if (response != null)
		{
			return ResponseBuilder.WithRouter(Router).Success(response);
		}

		return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
	}

	public string GetAll()
	{
		List<SettingBottleDeposit> response = DB.MySqlORM.DB.Select<SettingBottleDeposit>().ToList();
	
		return ResponseBuilder.WithRouter(Router).Success(response);
	}
	
	public string Create()
	{
		SettingBottleDeposit entity = SerializeData.DeserializeObject<SettingBottleDeposit>(Data);
		// InsertOrUpdate inserts when the entity's key is not found and updates otherwise, so
		// Create behaves the same as UpdateOrCreate.
		SettingBottleDeposit response = DB.MySqlORM.DB.GetRepository<SettingBottleDeposit>().InsertOrUpdate(entity);
		
		if (response != null)
		{
			return ResponseBuilder.WithRouter(Router).Success(response);
		}

		return ResponseBuilder.WithRouter(Router).Error("Create Failed");
	}
	
	public string Update()
	{
		SettingBottleDeposit entity = SerializeData.DeserializeObject<SettingBottleDeposit>(Data);
		// SetSource matches on the entity's primary key. Zero affected rows, for example an Id
		// that is not stored, gives the error reply.
		int response = DB.MySqlORM.DB.Update<SettingBottleDeposit>().SetSource(entity).ExecuteAffrows();
		
		if (response > 0)
		{
			return ResponseBuilder.WithRouter(Router).Success(response);
		}

		return ResponseBuilder.WithRouter(Router).Error("Update Failed");
	}

	public string UpdateOrCreate()
	{
		SettingBottleDeposit entity = SerializeData.DeserializeObject<SettingBottleDeposit>(Data);
		SettingBottleDeposit response = DB.MySqlORM.DB.GetRepository<SettingBottleDeposit>().InsertOrUpdate(entity);
		
		if (response != null)
		{
			return ResponseBuilder.WithRouter(Router).Success(response);
		}

		return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
	}

	public string Remove(string id)
	{
		int response = DB.MySqlORM.DB.Delete<SettingBottleDeposit>().Where(item => item.Id == id).ExecuteAffrows();
		
		if (response > 0)
		{
			return ResponseBuilder.WithRouter(Router).Success(id);
		}
	
		return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
	}
	
	public string SortItems()
	{
		// Only Id and Sort of each element are used. Each element gets its own single-column
		// update with no transaction, and the reply is success however many rows changed.
		List<SettingBottleDeposit> entity = SerializeData.DeserializeObject<List<SettingBottleDeposit>>(Data);

		foreach (var item in entity)
		{
			DB.MySqlORM.DB.Update<SettingBottleDeposit>(item.Id).Set(m => m.Sort, item.Sort).ExecuteAffrows();
		}
		
		var response = ResponseBuilder.WithRouter(Router).Success(true);
		
		return response;
	}
}
