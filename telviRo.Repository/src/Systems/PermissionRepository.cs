/*
 * Four repositories serve create, read, update and delete calls for permissions, role-permission
 * links, roles and role-user links, and each returns the string that ResponseBuilder produces.
 * Each repository is built from one RequestModel. The constructor copies the body, router, station
 * and recall values, and every method reads those copies: writes deserialize Data, and every
 * response is tagged with Router. All database access goes through the shared MySqlORM.DB
 * instance. Every write, removals included, also starts InitialRepository.CacheService on the
 * thread pool without awaiting it. Parent-child writes save the parent first so its Id can be
 * stamped onto each child row.
 */
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;

namespace telviRo.Repository.Systems
{
    /// <summary>
    /// 权限管理表
    /// </summary>
    public class PermissionRepository
    {
        /// <summary>
        /// Set up once in the constructor with the recall and station values; each method chains
        /// WithRouter(Router) onto it before calling Success or Error.
        /// </summary>
        private ResponseBuilder ResponseBuilder { get; set; }

        /// <summary>
        /// Request body as text, or null when the request has no body; the write methods
        /// deserialize it into their input model.
        /// </summary>
        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Router { get; set; }
        public string Parameters { get; set; }

        /// <summary>
        /// 唯一索引，幂等支持
        /// </summary>
        public string Recall { get; set; }

        /// <summary>
        /// Method names that the constructor compares against request.Method.
        /// </summary>
        public List<string> IgnoreLogin { get; set; } = new List<string>();
        public bool IsLogin { get; set; }
        /// <summary>
        /// Never null after construction, because a missing station becomes an empty string.
        /// </summary>
        public string StationId { get; set; }
        /// <summary>
        /// Copies the request fields the methods use and hands the recall and station values to a
        /// new ResponseBuilder, with an empty string for either when it is missing. It throws
        /// InvalidOperationException when request.Method is listed in IgnoreLogin while IsLogin is
        /// false.
        /// </summary>
        public PermissionRepository(RequestModel request)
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

        /// <summary>
        /// Loads one permission by Id, with its SystemPermissionRouter collection filled in through
        /// IncludeMany.
        /// </summary>
        public string GetOne(string id)
        {
            var response = MySqlORM.DB.Select<SystemPermissions>()
                .Where(item => item.Id == id)
                .IncludeMany(p => p.SystemPermissionRouter)
                .ToOne();
            // ToOne gives null when no row has this Id, and this branch turns that into an Error
            // response rather than an exception.
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response, "");
            }
            else return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }

        /// <summary>
        /// Returns every permission, each with its routers, in one Success response, with no filter
        /// or paging.
        /// </summary>
        public string GetAll()
        {
            var response = MySqlORM.DB.Select<SystemPermissions>()
                .IncludeMany(p => p.SystemPermissionRouter)
                .ToList();
            return ResponseBuilder.WithRouter(Router).Success(response, "");
        }

        /// <summary>
        /// Builds a new SystemPermissions from the model's Group, Title and Description without
        /// copying item.Id, then saves each Permissions entry linked to the saved row.
        /// </summary>
        public string Create()
        {
            var item = SerializeData.DeserializeObject<SystemPermissionModel>(Data);
            var sp = new SystemPermissions
            {
                Group=item.Group,
                Title=item.Title,
                Description=item.Description
            };
            // Must run before the loop, because the saved entity supplies the Id that each
            // router's RouterId is set to.
            var thisSp = MySqlORM.DB.GetRepository<SystemPermissions>().InsertOrUpdate(sp);

            var spRouter = new List<SystemPermissionRouters>();
            // A null or empty Permissions list skips the loop and leaves spRouter empty.
            if (item.Permissions != null &&item.Permissions.Any())
            {
                foreach (var i in item.Permissions)
                {
                    // Links the router entry to its parent permission, overwriting any RouterId
                    // sent in the body.
                    i.RouterId = thisSp.Id;
                    var tempRouter = MySqlORM.DB.GetRepository<SystemPermissionRouters>().InsertOrUpdate(i);
                    spRouter.Add(tempRouter);
                }
            }

            // Started without awaiting, so the response may be returned before the cache work
            // finishes.
            Task.Run(InitialRepository.CacheService);
            if (thisSp != null)
            {
                // Attaches the saved routers so the response has the same shape that GetOne
                // returns.
                thisSp.SystemPermissionRouter = spRouter;
                return ResponseBuilder.WithRouter(Router).Success(thisSp, "");
            }
            else return ResponseBuilder.WithRouter(Router).Error("Create Failed");
        }

        /// <summary>
        /// Replaces a permission and its whole router set. The permission row is saved with
        /// item.Id, every existing router row for it is deleted, and the body's Permissions are
        /// then saved under response.Id.
        /// </summary>
        public string Update()
        {
            var item = SerializeData.DeserializeObject<SystemPermissionModel>(Data);
            var sp = new SystemPermissions
            {
                Id = item.Id,
                Group = item.Group,
                Title = item.Title,
                Description = item.Description
            };
            var response = MySqlORM.DB.GetRepository<SystemPermissions>().InsertOrUpdate(sp);

            // The delete runs before the inserts below, so the new rows are not removed with the
            // old ones. A null or empty Permissions list therefore leaves the permission with no
            // routers.
            MySqlORM.DB.Delete<SystemPermissionRouters>().Where(p => p.RouterId == response.Id).ExecuteAffrows();
            List<SystemPermissionRouters> spRouter = new List<SystemPermissionRouters>();
            if (item.Permissions != null && item.Permissions.Any())
            {
                foreach (var i in item.Permissions)
                {
                    i.RouterId = response.Id;
                    var tempRouter = MySqlORM.DB.GetRepository<SystemPermissionRouters>().InsertOrUpdate(i);
                    spRouter.Add(tempRouter);
                }
            }

            Task.Run(InitialRepository.CacheService);
            if (response != null)
            {
                response.SystemPermissionRouter = spRouter;
                return ResponseBuilder.WithRouter(Router).Success(response, "");
            }
            else return ResponseBuilder.WithRouter(Router).Error("Update Failed");
        }

        /// <summary>
        /// Runs the same steps as Update, so router rows are replaced the same way; only the error
        /// text differs.
        /// </summary>
        public string UpdateOrCreate()
        {
            var item = SerializeData.DeserializeObject<SystemPermissionModel>(Data);
            var sp = new SystemPermissions
            {
                Id = item.Id,
                Group = item.Group,
                Title = item.Title,
                Description = item.Description
            };
            var response = MySqlORM.DB.GetRepository<SystemPermissions>().InsertOrUpdate(sp);

            MySqlORM.DB.Delete<SystemPermissionRouters>().Where(p => p.RouterId == response.Id).ExecuteAffrows();
            List<SystemPermissionRouters> spRouter = new List<SystemPermissionRouters>();
            if (item.Permissions != null && item.Permissions.Any())
            {
                foreach (var i in item.Permissions)
                {
                    i.RouterId = response.Id;
                    var tempRouter = MySqlORM.DB.GetRepository<SystemPermissionRouters>().InsertOrUpdate(i);
                    spRouter.Add(tempRouter);
                }
            }

            Task.Run(InitialRepository.CacheService);
            if (response != null)
            {
                response.SystemPermissionRouter = spRouter;
                return ResponseBuilder.WithRouter(Router).Success(response, "");
            }
            else return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }

        /// <summary>
        /// Deletes the permission and then its routers by RouterId. The result depends only on the
        /// first count, so a missing permission yields Error even when router rows were removed.
        /// </summary>
        public string Remove(string id)
        {
            var response = MySqlORM.DB.Delete<SystemPermissions>().Where(item => item.Id == id).ExecuteAffrows();
            MySqlORM.DB.Delete<SystemPermissionRouters>().Where(item => item.RouterId == id).ExecuteAffrows();

            Task.Run(InitialRepository.CacheService);
            if (response > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(id);
            }
            else return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
        }
    }



    /// <summary>
    /// 角色权限管理表
    /// </summary>
    public class RolePermissionRepository
    {
        private ResponseBuilder ResponseBuilder { get; set; }

        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Router { get; set; }
        public string Parameters { get; set; }

        /// <summary>
        /// 唯一索引，幂等支持
        /// </summary>
        public string Recall { get; set; }

        public List<string> IgnoreLogin { get; set; } = new List<string>();
        public bool IsLogin { get; set; }
        public string StationId { get; set; }

        /// <summary>
        /// Same setup as PermissionRepository: it copies the request values and gives the recall
        /// and station values to a new ResponseBuilder.
        /// </summary>
        public RolePermissionRepository(RequestModel request)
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

        /// <summary>
        /// Filters on RoleId, so id is a role's Id and the result is the list of that role's
        /// permission rows.
        /// </summary>
        public string GetByRoleId(string id)
        {
            var response = MySqlORM.DB.Select<SystemRolePermissions>()
                .Where(item => item.RoleId == id)
                .ToList();
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response, "");
            }
            else return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }

        public string GetAll()
        {
            var response = MySqlORM.DB.Select<SystemRolePermissions>()
                .ToList();
            return ResponseBuilder.WithRouter(Router).Success(response, "");
        }

        /// <summary>
        /// Saves the body as one SystemRolePermissions row exactly as deserialized, including any
        /// Id and RoleId it carries.
        /// </summary>
        public string Create()
        {
            var item = SerializeData.DeserializeObject<SystemRolePermissions>(Data);
            var response = MySqlORM.DB.GetRepository<SystemRolePermissions>().InsertOrUpdate(item);
            Task.Run(InitialRepository.CacheService);
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response, "");
            }
            else return ResponseBuilder.WithRouter(Router).Error("Create Failed");
        }

        public string Update()
        {
            var item = SerializeData.DeserializeObject<SystemRolePermissions>(Data);
            // Updates the row that matches the source entity's key. The Success body is the
            // affected-row count, not the entity, and a count of zero is treated as failure.
            var response = MySqlORM.DB.Update<SystemRolePermissions>()
                .SetSource(item)
                .ExecuteAffrows();
            Task.Run(InitialRepository.CacheService);
            if (response > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(response, "");
            }
            else return ResponseBuilder.WithRouter(Router).Error("Update Failed");
        }

        /// <summary>
        /// Identical to Create apart from the error text.
        /// </summary>
        public string UpdateOrCreate()
        {
            var item = SerializeData.DeserializeObject<SystemRolePermissions>(Data);
            var response = MySqlORM.DB.GetRepository<SystemRolePermissions>().InsertOrUpdate(item);
            Task.Run(InitialRepository.CacheService);
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response, "");
            }
            else return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }

        /// <summary>
        /// Matches on RoleId, not on the row's own Id, so every permission row of role id is
        /// deleted. Error is returned only when that role had no rows.
        /// </summary>
        public string Remove(string id)
        {
            var response = MySqlORM.DB.Delete<SystemRolePermissions>()
                .Where(item => item.RoleId == id)
                .ExecuteAffrows();
            Task.Run(InitialRepository.CacheService);
            if (response > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(id);
            }
            else return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
        }
    }




    /// <summary>
    /// 角色管理表
    /// </summary>
    public class RoleRepository
    {
        private ResponseBuilder ResponseBuilder { get; set; }

        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Router { get; set; }
        public string Parameters { get; set; }

        /// <summary>
        /// 唯一索引，幂等支持
        /// </summary>
        public string Recall { get; set; }

        public List<string> IgnoreLogin { get; set; } = new List<string>();
        public bool IsLogin { get; set; }
        public string StationId { get; set; }
        /// <summary>
        /// Copies the request values the same way as the other repositories.
        /// </summary>
        public RoleRepository(RequestModel request)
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

        /// <summary>
        /// Unlike GetAll, this loads the role on its own, without its SystemRolePermission list.
        /// </summary>
        public string GetOne(string id)
        {
            var response = MySqlORM.DB.Select<SystemRoles>()
                .Where(item => item.Id == id)
                .ToOne();
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response, "");
            }
            else return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }

        /// <summary>
        /// Fills each role's SystemRolePermission list through IncludeMany.
        /// </summary>
        public string GetAll()
        {
            var response = MySqlORM.DB.Select<SystemRoles>()
                .IncludeMany(p => p.SystemRolePermission)
                .ToList();
            return ResponseBuilder.WithRouter(Router).Success(response, "");
        }

        /// <summary>
        /// Creates the role from the model's Name and Description, then saves each Permissions
        /// entry with RoleId set to the new role's Id.
        /// </summary>
        public string Create()
        {
            var item = SerializeData.DeserializeObject<SystemRolePermissionModel>(Data);
            var sp = new SystemRoles
            {
                Name=item.Name,
                Description=item.Description
            };
            var thisSp = MySqlORM.DB.GetRepository<SystemRoles>().InsertOrUpdate(sp);

            var spRouter = new List<SystemRolePermissions>();
            if (item.Permissions != null && item.Permissions.Any())
            {
                foreach (var i in item.Permissions)
                {
                    // Overwrites any RoleId in the body so the entry belongs to the role that was
                    // just saved.
                    i.RoleId = thisSp.Id;
                    var tempRouter = MySqlORM.DB.GetRepository<SystemRolePermissions>().InsertOrUpdate(i);
                    spRouter.Add(tempRouter);
                }
            }

            Task.Run(InitialRepository.CacheService);
            if (thisSp != null)
            {
                thisSp.SystemRolePermission = spRouter;
                return ResponseBuilder.WithRouter(Router).Success(thisSp, "");
            }
            else return ResponseBuilder.WithRouter(Router).Error("Create Failed");
        }

        /// <summary>
        /// Full replace: saves the role, deletes all of its permission rows, then saves the body's
        /// entries, leaving exactly the entries that were sent.
        /// </summary>
        public string Update()
        {
            var item = SerializeData.DeserializeObject<SystemRolePermissionModel>(Data);
            var sp = new SystemRoles
            {
                Id = item.Id,
                Name = item.Name,
                Description = item.Description
            };
            var response = MySqlORM.DB.GetRepository<SystemRoles>().InsertOrUpdate(sp);

            // Runs after the role save, because it filters on response.Id.
            MySqlORM.DB.Delete<SystemRolePermissions>().Where(p => p.RoleId == response.Id).ExecuteAffrows();
            List<SystemRolePermissions> spRouter = new List<SystemRolePermissions>();
            if (item.Permissions != null && item.Permissions.Any())
            {
                foreach (var i in item.Permissions)
                {
                    i.RoleId = response.Id;
                    var tempRouter = MySqlORM.DB.GetRepository<SystemRolePermissions>().InsertOrUpdate(i);
                    spRouter.Add(tempRouter);
                }
            }

            Task.Run(InitialRepository.CacheService);
            if (response != null)
            {
                response.SystemRolePermission = spRouter;
                return ResponseBuilder.WithRouter(Router).Success(response, "");
            }
            else return ResponseBuilder.WithRouter(Router).Error("Update Failed");
        }

        /// <summary>
        /// Unlike Update, this keeps rows that are sent again. It saves each incoming entry, then
        /// deletes only those earlier rows of the role whose Ids were not returned by these saves.
        /// </summary>
        public string UpdateOrCreate()
        {
            var item = SerializeData.DeserializeObject<SystemRolePermissionModel>(Data);
            var sp = new SystemRoles
            {
                Id = item.Id,
                Name = item.Name,
                Description = item.Description
            };
            var response = MySqlORM.DB.GetRepository<SystemRoles>().InsertOrUpdate(sp);

            // Captures the role's current permission Ids before any save, selected by item.Id from
            // the body.
            var pIds=MySqlORM.DB.Select<SystemRolePermissions>().Where(p=> p.RoleId == item.Id).ToList(e=>e.Id);

            List<String> ids=new List<string>();
            List<SystemRolePermissions> spRouter = new List<SystemRolePermissions>();
            if (item.Permissions != null && item.Permissions.Any())
            {
                foreach (var i in item.Permissions)
                {
                    i.RoleId = response.Id;
                    var tempRouter = MySqlORM.DB.GetRepository<SystemRolePermissions>().InsertOrUpdate(i);
                    spRouter.Add(tempRouter);
                    // Collects the Id that each saved row ends up with, for the difference
                    // computed below.
                    ids.Add(tempRouter.Id);
                }

                //删减的权限
                var removeIds=pIds.Except(ids).ToList();
                // Example: existing Ids [a, b, c] and saved Ids [b, c, d] give removeIds [a], so
                // only a is deleted, and d is the row just inserted.
                MySqlORM.DB.Delete<SystemRolePermissions>(removeIds).ExecuteAffrows();
            }
            else
            {
                // With no Permissions in the body, every permission row of the role is deleted.
                MySqlORM.DB.Delete<SystemRolePermissions>().Where(p=>p.RoleId==item.Id).ExecuteAffrows();
            }

            Task.Run(InitialRepository.CacheService);
            if (response != null)
            {
                response.SystemRolePermission = spRouter;
                return ResponseBuilder.WithRouter(Router).Success(response, "");
            }
            else return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }

        /// <summary>
        /// Removes the role and then its permission rows; the result reflects only the count from
        /// the role delete.
        /// </summary>
        public string Remove(string id)
        {
            var response = MySqlORM.DB.Delete<SystemRoles>().Where(item => item.Id == id).ExecuteAffrows();
            MySqlORM.DB.Delete<SystemRolePermissions>().Where(item => item.RoleId == id).ExecuteAffrows();
            Task.Run(InitialRepository.CacheService);
            if (response > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(id);
            }
            else return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
        }
    }



    /// <summary>
    /// 角色用户关系表
    /// </summary>
    public class RoleUserRepository
    {
        private ResponseBuilder ResponseBuilder { get; set; }

        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Router { get; set; }
        public string Parameters { get; set; }

        /// <summary>
        /// 唯一索引，幂等支持
        /// </summary>
        public string Recall { get; set; }

        public List<string> IgnoreLogin { get; set; } = new List<string>();
        public bool IsLogin { get; set; }
        public string StationId { get; set; }

        /// <summary>
        /// Copies the request values and sets up the response builder the same way as the other
        /// repositories.
        /// </summary>
        public RoleUserRepository(RequestModel request)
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

        /// <summary>
        /// Returns the user links of role id as a list.
        /// </summary>
        public string GetByRoleId(string id)
        {
            var response = MySqlORM.DB.Select<SystemRoleUsers>()
                .Where(item => item.RoleId == id)
                .ToList();
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response, "");
            }
            else return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }

        public string GetAll()
        {
            var response = MySqlORM.DB.Select<SystemRoleUsers>()
                .ToList();
            return ResponseBuilder.WithRouter(Router).Success(response, "");
        }

        /// <summary>
        /// Saves one link row as sent. Nothing sets RoleId here, so the body itself must carry it.
        /// </summary>
        public string Create()
        {
            var item = SerializeData.DeserializeObject<SystemRoleUsers>(Data);
            var response = MySqlORM.DB.GetRepository<SystemRoleUsers>().InsertOrUpdate(item);
            Task.Run(InitialRepository.CacheService);
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response, "");
            }
            else return ResponseBuilder.WithRouter(Router).Error("Create Failed");
        }

        public string Update()
        {
            var item = SerializeData.DeserializeObject<SystemRoleUsers>(Data);
            // The Success body is the affected-row count; zero means no row matched the entity's
            // key, which returns Error.
            var response = MySqlORM.DB.Update<SystemRoleUsers>()
                .SetSource(item)
                .ExecuteAffrows();
            Task.Run(InitialRepository.CacheService);
            if (response > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(response, "");
            }
            else return ResponseBuilder.WithRouter(Router).Error("Update Failed");
        }

        /// <summary>
        /// Same as Create apart from the error text.
        /// </summary>
        public string UpdateOrCreate()
        {
            var item = SerializeData.DeserializeObject<SystemRoleUsers>(Data);
            var response = MySqlORM.DB.GetRepository<SystemRoleUsers>().InsertOrUpdate(item);
            Task.Run(InitialRepository.CacheService);
            if (response != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(response, "");
            }
            else return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }

        /// <summary>
        /// Deletes every link of role id, removing all of that role's users at once, and returns
        /// Error when the role had no links.
        /// </summary>
        public string Remove(string id)
        {
            var response = MySqlORM.DB.Delete<SystemRoleUsers>()
                .Where(item => item.RoleId == id)
                .ExecuteAffrows();
            Task.Run(InitialRepository.CacheService);
            if (response > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(id);
            }
            else return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
        }
    }
}
