/*
 * Maintains SystemRouters rows and, after every write or delete, starts
 * InitialRepository.CacheService on the thread pool without awaiting it. The reply is therefore
 * built before that work finishes, and any exception it throws is not seen here. The constructor
 * captures the request fields and a ResponseBuilder. Unlike Create, UpdateOrCreate accepts a JSON
 * list and saves each router separately.
 */
#region Namespaces

using FreeSql;
using telviRo.Entity;
using DB = telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Repository.Common;
using telviRo.Model;

#endregion

namespace telviRo.Repository.Systems;

public class RouterRepository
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
	public List<string> IgnoreLogin { get; set; } = [];

	public RouterRepository(RequestModel request)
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
		SystemRouters response = DB.MySqlORM.DB.Select<SystemRouters>().Where(item => item.Id == id).ToOne();
		
		if (response != null)
		{
			return ResponseBuilder.WithRouter(Router).Success(response);
		}

		return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
	}

	public string GetAll()
	{
		List<SystemRouters> response = DB.MySqlORM.DB.Select<SystemRouters>().ToList();
	
		return ResponseBuilder.WithRouter(Router).Success(response);
	}
	
	public string Create()
	{
		SystemRouters entity = SerializeData.DeserializeObject<SystemRouters>(Data);
		// InsertOrUpdate chooses insert or update according to whether the entity's key already
		// exists.
		SystemRouters response = DB.MySqlORM.DB.GetRepository<SystemRouters>().InsertOrUpdate(entity);

		// The cache task starts before response is checked, so it runs even when the save reports
		// failure.
		Task.Run(InitialRepository.CacheService);
		
		if (response != null)
		{
			return ResponseBuilder.WithRouter(Router).Success(response);
		}

		return ResponseBuilder.WithRouter(Router).Error("Create Failed");
	}
	
	public string Update()
	{
		SystemRouters entity = SerializeData.DeserializeObject<SystemRouters>(Data);
		// A zero affected-row count, for example an Id with no stored row, yields the error reply
		// after the cache task has already started.
		int response = DB.MySqlORM.DB.Update<SystemRouters>().SetSource(entity).ExecuteAffrows();
		
		Task.Run(InitialRepository.CacheService);
		
		if (response > 0)
		{
			return ResponseBuilder.WithRouter(Router).Success(response);
		}

		return ResponseBuilder.WithRouter(Router).Error("Update Failed");
	}

	public string UpdateOrCreate()
	{
		List<SystemRouters> response = [];
		// Each router is saved on its own with no surrounding transaction, so an exception partway
		// through leaves the earlier items saved. response collects the stored entities in input
		// order.
		List<SystemRouters> entities = SerializeData.DeserializeObject<List<SystemRouters>>(Data);

		foreach (var entity in entities)
		{
			SystemRouters node = DB.MySqlORM.DB.GetRepository<SystemRouters>().InsertOrUpdate(entity);
			response.Add(node);
		}
		
		Task.Run(InitialRepository.CacheService);
	
		
		if (response != null)
		{
			return ResponseBuilder.WithRouter(Router).Success(response);
		}

		return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
	}

	public string Remove(string id)
	{
		// Deleting by Id removes at most the matching row. The cache task starts whether or not a
		// row was found.
		int response = DB.MySqlORM.DB.Delete<SystemRouters>().Where(item => item.Id == id).ExecuteAffrows();
		
		Task.Run(InitialRepository.CacheService);
		
		if (response > 0)
		{
			return ResponseBuilder.WithRouter(Router).Success(id);
		}
	
		return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
	}
}
