/*
 * Manages StoreDepartments rows together with their translated names, which are stored as
 * MenuLanguage rows linked by ItemId and the fixed Key "department". Reads attach only those
 * language rows. Writes stamp each language row with the department's Id and that key before
 * saving it. Create, UpdateOrCreate and Remove wrap the department and language writes in one
 * FreeSql transaction. Removal is refused while any MenuCategories row still points at the
 * department.
 */
#region Namespaces

using FreeSql;
using telviRo.Entity;
using DB = telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Repository.Common;
using telviRo.Model;

#endregion

namespace telviRo.Repository.Store;

public class DepartmentRepository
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

	public DepartmentRepository(RequestModel request)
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
		// The IncludeMany filter keeps only language rows whose Key is "department", so
		// translations of other item kinds that share an ItemId are not attached.
		StoreDepartments response = DB.MySqlORM.DB.Select<StoreDepartments>().Where(item => item.Id == id)
										.IncludeMany(language => language.Languages, then => then.Where(lang => lang.Key == "department"))
											.ToOne();
		
		if (response != null)
		{
			return ResponseBuilder.WithRouter(Router).Success(response);
		}

		return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
	}

	public string GetAll()
	{
		// Sort orders first and Id breaks ties, so departments with equal Sort values come back in
		// a fixed order.
		List<StoreDepartments> response = DB.MySqlORM.DB.Select<StoreDepartments>()
										.IncludeMany(language => language.Languages, then => then.Where(lang => lang.Key == "department"))
										.OrderBy(item => item.Sort)
										.OrderBy(item => item.Id)
											.ToList();
	
		return ResponseBuilder.WithRouter(Router).Success(response);
	}
	
	public string Create()
	{
		StoreDepartments response = new StoreDepartments();

		// Inside Transaction, an exception from any save rolls back the department and all of its
		// language rows together. response is reassigned from within the lambda.
		DB.MySqlORM.DB.Transaction(() =>
		{
			StoreDepartments entity = SerializeData.DeserializeObject<StoreDepartments>(Data);
			response = DB.MySqlORM.DB.GetRepository<StoreDepartments>().InsertOrUpdate(entity);

			// Each language row takes the department's Id as ItemId and the "department" key,
			// which is what GetOne, GetAll and Remove filter on.
			foreach (var language in entity.Languages)
			{
				language.ItemId = entity.Id;
				language.Key = "department";
				DB.MySqlORM.DB.GetRepository<MenuLanguage>().InsertOrUpdate(language);
			}
		});
		
		if (response != null)
		{
			return ResponseBuilder.WithRouter(Router).Success(response);
		}

		return ResponseBuilder.WithRouter(Router).Error("Create Failed");
	}
	
	public string Update()
	{
		StoreDepartments entity = SerializeData.DeserializeObject<StoreDepartments>(Data);
		// These updates run outside a transaction. The success test looks only at the department
		// row count, not at the language updates.
		int response = DB.MySqlORM.DB.Update<StoreDepartments>().SetSource(entity).ExecuteAffrows();

		foreach (var language in entity.Languages)
		{
			language.ItemId = entity.Id;
			language.Key = "department";
			// The row is targeted by the language's own Id, so a language row that is not already
			// stored is not inserted here.
			DB.MySqlORM.DB.Update<MenuLanguage>(language.Id).SetSource(language).ExecuteAffrows();
		}

		if (response > 0)
		{
			return ResponseBuilder.WithRouter(Router).Success(response);
		}

		return ResponseBuilder.WithRouter(Router).Error("Update Failed");
	}

	public string UpdateOrCreate()
	{
		StoreDepartments response = new StoreDepartments();
		
		DB.MySqlORM.DB.Transaction(() =>
		{
			StoreDepartments entity = SerializeData.DeserializeObject<StoreDepartments>(Data);
			response = DB.MySqlORM.DB.GetRepository<StoreDepartments>().InsertOrUpdate(entity);

			foreach (var language in entity.Languages)
			{
				language.ItemId = entity.Id;
				language.Key = "department";
				DB.MySqlORM.DB.GetRepository<MenuLanguage>().InsertOrUpdate(language);
			}
		});
		
		if (response != null)
		{
			return ResponseBuilder.WithRouter(Router).Success(response);
		}

		return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
	}

	public string Remove(string id)
	{
		int response = 0;
		
		// The category count is checked before the transaction. Any MenuCategories row with this
		// DepartmentId blocks removal, and nothing is deleted.
		long existingRecord = DB.MySqlORM.DB.Select<MenuCategories>().Where(item => item.DepartmentId == id).Count();

		if (existingRecord > 0)
		{
			return ResponseBuilder.WithRouter(Router).Error("Please Remove Category First");
		}
		else
		{
			DB.MySqlORM.DB.Transaction(() =>
			{
				response = DB.MySqlORM.DB.Delete<StoreDepartments>().Where(item => item.Id == id).ExecuteAffrows();
				// Only language rows with the "department" key are deleted alongside the
				// department. response reflects just the department delete, so an Id with no
				// department row reports failure.
				DB.MySqlORM.DB.Delete<MenuLanguage>().Where(item => item.ItemId == id).Where(item => item.Key == "department").ExecuteAffrows();
			});
		}

		if (response > 0)
		{
			return ResponseBuilder.WithRouter(Router).Success(id);
		}
	
		return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
	}
	
	public string SortDepartment()
	{
		List<StoreDepartments> departments = SerializeData.DeserializeObject<List<StoreDepartments>>(Data);

		foreach (var department in departments)
		{
			// Only Id and Sort are applied. Other fields in the posted list are ignored.
			DB.MySqlORM.DB.Update<StoreDepartments>(department.Id).Set(m => m.Sort, department.Sort).ExecuteAffrows();
		}
		
		var response = ResponseBuilder.WithRouter(Router).Success(true);
		
		return response;
	}
}
