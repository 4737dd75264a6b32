/*
 * Handles reading and writing operation panel settings (SettingOperationPanel rows) through the
 * shared FreeSql instance MySqlORM.DB. The constructor copies the routing and payload fields from
 * a RequestModel and prepares a ResponseBuilder that carries the request's recall value and
 * station. Each public method then queries or writes rows and returns the string built by that
 * ResponseBuilder, tagged with the request's router. The write methods read their input from Data,
 * the request body as text, so the body must hold one serialized panel, or a JSON array of panels
 * for UpdateOrCreate.
 */
using Newtonsoft.Json;
using telviRo.Entity;
using telviRo.Entity.Model;
using telviRo.Model;
using telviRo.Repository.Common;

namespace telviRo.Repository.Setting
{
    public class OperationPanelRepository
    {
        /// <summary>
        /// Built once per instance in the constructor with recall and station already set; each
        /// method adds only the router before choosing Success or Error.
        /// </summary>
        private ResponseBuilder ResponseBuilder { get; set; }
        public string? Data { get; set; }
        public string? Key { get; set; }
        public string? Token { get; set; }
        public string? UserId { get; set; }
        public string? Router { get; set; }
        public string? Parameters { get; set; }
        public List<string> IgnoreLogin { get; set; } = new List<string>();
        public bool IsLogin { get; set; } = false;
        public string StationId { get;set; }
        public OperationPanelRepository(RequestModel request)
        {
            // Runs before any field is assigned, so a rejected request never gets a
            // ResponseBuilder; a null Method is looked up as an empty string.
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
                throw new InvalidOperationException("Login Failed");

            // The body is kept only as its string form and deserialized later by each write
            // method; a null body leaves Data null.
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId= request.UserId;
            // A missing station becomes an empty string, so StationId and the station passed to
            // the builder are never null.
            StationId=request.StationId ?? string.Empty;
            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder.SetRecall(request.Recall??string.Empty)
                            .SetStation(StationId);
        }

        public string GetOne(string id)
        {
            // ToOne yields null when no row has this Id, and that null selects the "Get Item
            // Failed" response.
            var data = telviRo.Common.DB.MySqlORM.DB.Select<SettingOperationPanel>()
                .Where(item => item.Id == id)?.ToOne();
            if (data != null)
            {
                return ResponseBuilder.WithRouter(Router)
                                        .Success(data);
            }
            return ResponseBuilder.WithRouter(Router)
                                        .Error("Get Item Failed");
        }
        public string GetAll()
        {
            // Returns every row with no filter, paging or ordering.
            var data = telviRo.Common.DB.MySqlORM.DB.Select<SettingOperationPanel>().ToList();

            return ResponseBuilder.WithRouter(Router)
                                    .Success(data);
        }
        public string Create()
        {
            var modal=telviRo.Common.Helper.SerializeData.DeserializeObject<SettingOperationPanel>(Data);

            // InsertOrUpdate inserts the entity when its key is not found and updates it
            // otherwise, and returns the saved entity for the success payload.
            var resposne=telviRo.Common.DB.MySqlORM.DB.GetRepository<SettingOperationPanel>().InsertOrUpdate(modal);

            if (resposne != null)
            {
                return ResponseBuilder.WithRouter(Router)
                                        .Success(resposne);
            }
            return ResponseBuilder.WithRouter(Router)
                                .Error("Create Failed");
        }
        public string Update()
        {
            var modal = telviRo.Common.Helper.SerializeData.DeserializeObject<SettingOperationPanel>(Data);

            // SetSource matches the row by the model's primary key. A key that matches nothing
            // affects 0 rows, which leads to the error branch.
            var resposne = telviRo.Common.DB.MySqlORM.DB.Update<SettingOperationPanel>()
                .SetSource(modal)
                .ExecuteAffrows();

            if (resposne>0)
            {
                return ResponseBuilder.WithRouter(Router)
                                        .Success(resposne);
            }
            return ResponseBuilder.WithRouter(Router)
                                .Error("Update Failed");
        }
        public string UpdateOrCreate()
        {
            // Expects a JSON array. Each element is saved by its own InsertOrUpdate call, and the
            // saved entities are collected in input order, so an empty array returns an empty list
            // as success.
            var modal = telviRo.Common.Helper.SerializeData.DeserializeObject<List<SettingOperationPanel>>(Data);
            List<SettingOperationPanel> lst = new();
            foreach (var item in modal)
            {
                var result = telviRo.Common.DB.MySqlORM.DB.GetRepository<SettingOperationPanel>().InsertOrUpdate(item);
                
                lst.Add(result);
            }

            if (lst != null)
            {
                return ResponseBuilder.WithRouter(Router)
                                        .Success(lst);
            }
            return ResponseBuilder.WithRouter(Router)
                                .Error("UpdateOrCreate Failed");
        }
        public string Remove(string id)
        {
            // On success the response echoes the id rather than the row; an id with no row deletes
            // nothing and returns "Remove Failed".
            var resposne =telviRo.Common.DB.MySqlORM.DB.Delete<SettingOperationPanel>()
                .Where(item => item.Id == id)
                .ExecuteAffrows();

            if (resposne > 0)
            {
                return ResponseBuilder.WithRouter(Router)
                                        .Success(id);
            }
            return ResponseBuilder.WithRouter(Router)
                                .Error("Remove Failed");
        }

    }
}
