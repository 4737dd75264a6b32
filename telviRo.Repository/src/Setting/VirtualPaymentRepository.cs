/*
 * Serves CRUD requests for virtual payment settings. The constructor copies the request's body,
 * router and identifiers into properties. Each method reads or writes SettingVirtualPayments rows
 * through MySqlORM.DB and returns a string from the shared ResponseBuilder with the router
 * attached. Write methods deserialize their entity from Data, and no other table or cache is
 * touched.
 */
using Newtonsoft.Json.Linq;
using System.Data.Common;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;

namespace telviRo.Repository.Setting
{
    public class VirtualPaymentRepository
    {
        /// <summary>
        /// Created once per instance with recall and station; each method adds the router before
        /// building its success or error string.
        /// </summary>
        ResponseBuilder ResponseBuilder { get; set; }
        /// <summary>
        /// Raw request body as text, parsed by Create, Update and UpdateOrCreate.
        /// </summary>
        public string? Data { get; set; }
        public string? Key { get; set; }
        public string? Token { get; set; }
        public string? UserId { get; set; }
        public string? Router { get; set; }
        public string? Parameters { get; set; }
        public bool IsLogin { get; set; }
        public List<string>? IgnoreLogin { get; set; } = new List<string>();
        public string? StationId { get; set; }
        public VirtualPaymentRepository(RequestModel request)
        {
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
            // A missing body leaves Data null.
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            // A null station becomes an empty string before it reaches the builder.
            StationId = request.StationId ?? string.Empty;
            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty)
                           .SetStation(StationId);
        }

        public string GetOne(string id)
        {
            // A lookup with no matching Id gives null and the error response below.
            SettingVirtualPayments model = MySqlORM.DB.Select<SettingVirtualPayments>()
                                            .Where(item => item.Id == id)
                                            .ToOne();
            if (model != null)
            {
                return ResponseBuilder.WithRouter(Router)
                                      .Success(model);

            }
            return ResponseBuilder.WithRouter(Router)
                                  .Error("Get Item Failed");
        }

        public string GetAll()
        {
            // Returns every row unfiltered; an empty table is still a success with an empty list.
            List<SettingVirtualPayments> model = MySqlORM.DB.Select<SettingVirtualPayments>().ToList();
            return ResponseBuilder.WithRouter(Router)
                                  .Success(model);
        }

        public string Create()
        {
            SettingVirtualPayments payment = SerializeData.DeserializeObject<SettingVirtualPayments>(Data);
            // Same repository call as UpdateOrCreate; any non-null result is returned as the
            // payload.
            SettingVirtualPayments resp = MySqlORM.DB.GetRepository<SettingVirtualPayments>().InsertOrUpdate(payment);
            if (resp != null)
            {
                return ResponseBuilder.WithRouter(Router)
                                    .Success(resp);
            }
            return ResponseBuilder.WithRouter(Router)
                                  .Error("Create Failed");
        }
        public string Update()
        {
            SettingVirtualPayments payment = SerializeData.DeserializeObject<SettingVirtualPayments>(Data);
            // On success the payload is the affected-row count rather than the entity; 0 means
            // nothing matched and gives an error.
            int resp = MySqlORM.DB.Update<SettingVirtualPayments>().SetSource(payment).ExecuteAffrows();
            if (resp > 0)
            {
                return ResponseBuilder.WithRouter(Router)
                                    .Success(resp);
            }
            return ResponseBuilder.WithRouter(Router)
                                  .Error("Update Failed");
        }

        public string UpdateOrCreate()
        {
            SettingVirtualPayments payment = SerializeData.DeserializeObject<SettingVirtualPayments>(Data);
            SettingVirtualPayments resp = MySqlORM.DB.GetRepository<SettingVirtualPayments>().InsertOrUpdate(payment);
            if (resp != null)
            {
                return ResponseBuilder.WithRouter(Router)
                                    .Success(resp);
            }
            return ResponseBuilder.WithRouter(Router)
                                  .Error("UpdateOrCreate Failed");
        }

        public string Remove(string id)
        {
            // An unknown id deletes 0 rows and returns an error; on success the payload echoes the
            // id.
            int resp = MySqlORM.DB.Delete<SettingVirtualPayments>().Where(item => item.Id == id).ExecuteAffrows();
            if (resp > 0)
            {
                return ResponseBuilder.WithRouter(Router)
                                    .Success(id);
            }
            return ResponseBuilder.WithRouter(Router)
                                    .Error("Remove Failed");
        }
    }
}
