/*
 * Serves user account requests: listing, reading, saving and deleting users along with their role
 * and module links, PIN and barcode login, logout, and swapping permissions onto a cached user.
 * Each instance is built from one RequestModel, and the constructor copies the body, token, router
 * and station into properties that every method reads. When the token is known, the constructor
 * also resolves the caller's user id. Methods query and write through the shared DB object and
 * return the string produced by one ResponseBuilder, stamped with the request's router. Save and
 * delete methods start a background refresh of the global cache once their transaction is done.
 * Login and permission methods instead edit user entries held in GlobalCache.UserList directly,
 * and the Redis key "TemporaryUser" links CreateTemporaryUser to the fallback branch of
 * LoginWithPin.
 */
using telviRo.Repository.Services;
using telviRo.Model;
using telviRo.Entity;
using telviRo.Common.Helper;
using System.Web;
using System.Collections.Specialized;
using Newtonsoft.Json;
using telviRo.Common.DB;
using FreeSql;
using System.Linq.Expressions;
using telviRo.Repository.Common;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Security.Principal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Flurl;
using System.ComponentModel.Design;
using static telviRo.Common.DB.MySqlORM;


namespace telviRo.Repository.Account
{
    /// <summary>
    /// Holds the state of a single request, because the constructor configures the response builder
    /// with that request's recall value and station, so an instance should not be reused across
    /// requests.
    /// </summary>
    public class UserRepository
    {

        /// <summary>
        /// Created once per request in the constructor and reused by every method; each method adds
        /// the router before building its success or error string.
        /// </summary>
        private ResponseBuilder ResponseBuilder { get; set; }
        /// <summary>
        /// Raw request body as text, which the save, login and permission methods deserialize into
        /// a Users object.
        /// </summary>
        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// Stays null unless the constructor finds the request token in the token cache or the
        /// UserAccessTokens table; Logout and the permission methods depend on it.
        /// </summary>
        public string UserId { get; set; }
        public string Router { get; set; }
        /// <summary>
        /// Raw query string, which only GetAll parses for paging.
        /// </summary>
        public string Parameters { get; set; }
        public string Recall { get; set; }
        public List<string> IgnoreLogin { get; set; } = new List<string>() { };
        public bool IsLogin { get; set; }
        /// <summary>
        /// Never null after construction, because a missing station becomes an empty string; login
        /// stores it on new tokens and Logout filters on it.
        /// </summary>
        public string StationId { get; set; }
        public UserRepository(RequestModel request)
        {

            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
                throw new InvalidOperationException(message: "Login Failed");
            // The body object is turned into text here, so every later deserialization works from
            // this string.
            Data                = (request.Body)?.ToString();
            Key                 = request.Key;
            Token               = request.Token;
            Router              = request.Router;
            Parameters          = request.Parameters;
            StationId           = request.StationId ?? string.Empty;
            ResponseBuilder     = new ResponseBuilder();
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
            // The in-memory token list is checked first, and the database query runs only when the
            // cache has no match, so a token present in either place resolves the caller's user
            // id.
            if (GlobalCache.UserTokens.Tokens.Any(a=>a.Token == Token) || DB.Select<UserAccessTokens>().Where(a=>a.Token == Token).ToOne() != null)
                UserId = JWT_Token.GetToken(Token);
        }

        /// <summary>
        /// Loads one user by id together with its department, its role links with each linked
        /// system role, and its module links; an unknown id gives an error response instead of an
        /// empty success.
        /// </summary>
        public string GetOne(string id)
        {
            Users? result = DB.Select<Users>()
                .Where(item => item.Id == id)
                .Include(Ref => Ref.StoreDepartment)
                .IncludeMany(Ref => Ref.Roles, then => then.Include(Ref => Ref.SystemRole))
                .IncludeMany(Ref => Ref.Modules)
                .ToOne();
            if (result != null)
            {
                return this.ResponseBuilder
                    .WithRouter(Router)
                    .Success(result);
            }
            else
            {
                return this.ResponseBuilder
                    .WithRouter(Router)
                    .Error(message: "Get Item Failed");
            }
        }

        public string GetAll()
        {
            // A null Parameters value is parsed as an empty query, so both paging values fall back
            // to their defaults.
            NameValueCollection query_string = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            // Missing or non-numeric values fall back to page 0 and 10 per page; for example
            // "page=3&perpage=20" gives page 3 with 20 rows, while "page=x" keeps page 0.
            int page = query_string.Get("page") is string page_str && int.TryParse(page_str, out int page_value) ? page_value : 0;
            int perpage = query_string.Get("perpage") is string perpage_str && int.TryParse(perpage_str, out int perpage_value) ? perpage_value : 10;
            // The calls below are made on this builder without reassigning their results, so each
            // one relies on the builder being changed in place.
            ISelect<Users> users = DB
                .Select<Users>();
            // The count runs before paging is applied, so total is the number of all users, not
            // the size of the returned page; with 57 users and perpage 10 the response carries
            // total 57 and at most 10 items.
            users.Count(out long total);
            users.Page(page, perpage);
            users.Include(u => u.StoreDepartment);
            users.IncludeMany(r => r.Roles);
            users.IncludeMany(r => r.Modules);
            // Rows are ordered by the Sort column. Ordering is set after paging, but it applies to
            // the same builder before ToList runs the query.
            users.OrderBy(c => c.Sort);
            List<Users> items = users.ToList();
            return ResponseBuilder
                .WithRouter(Router)
                .WithTotal(total)
                .Success(items);
        }

        /// <summary>
        /// Builds a support user that exists only in Redis, never in the Users table: a random
        /// 6-character PIN, a random 12-character barcode, an empty id, a link to every system
        /// module and every system router. It returns the whole object, PIN included, to the
        /// caller.
        /// </summary>
        public string CreateTemporaryUser()
        {
            Users userObj           = new Users();
            userObj.Id              = "";
            userObj.Pin             = HelperFunctions.GenerateRandomString(6);
            userObj.Name            = "Customer Support";
            userObj.Status          = 1;
            userObj.DepartmentId    = "0";
            userObj.Barcode         = HelperFunctions.GenerateRandomString(12);

            // One module link is made per row in SystemModules, so the temporary user is granted
            // every module that exists at the moment of the call.
            List<SystemModules> systemModules = DB.Select<SystemModules>().ToList();
            List<SystemModuleUsers> systemModuleUsers = new List<SystemModuleUsers>();
            foreach (var module in systemModules)
            {
                SystemModuleUsers systemModuleUser = new SystemModuleUsers();
                systemModuleUser.ModuleId   = module.Id;
                // The user id stays empty because this user has no database row; the links are
                // embedded in the cached object only.
                systemModuleUser.UserId     = "";
                systemModuleUser.SystemModule = module;
                systemModuleUsers.Add(systemModuleUser);
            }
            userObj.Modules = systemModuleUsers;

            userObj.SystemRouters = DB.Select<SystemRouters>().ToList();

            //Reset The Data For Customer Support
            CSRedisORM.DB_SYNC.Set("TemporaryUser", userObj, -1);
            // Sets the key to expire after 3600 seconds, so the temporary PIN stops working one
            // hour after it is created.
            CSRedisORM.DB_SYNC.Expire("TemporaryUser", 3600);

            return ResponseBuilder.WithRouter(Router).Success(userObj, "", 0);
        }

        /// <summary>
        /// Saves a user from the request body and rebuilds its role and module links inside one DB
        /// transaction, then returns the saved user. Update and UpdateOrCreate run the same steps.
        /// </summary>
        public string Create()
        {
            try
            {
                // A body that does not deserialize throws here and lands in the catch block, which
                // returns the exception message as an error response.
                Users myUser    = SerializeData.DeserializeObject<Users>(Data);
                Users? response = null;
                DB.Transaction(() =>
                {
                    // InsertOrUpdate picks insert or update from the entity, so the same call
                    // serves new and existing users; the returned entity supplies the id used for
                    // the link rows below.
                    response = DB.GetRepository<Users>().InsertOrUpdate(myUser);
                    // All existing role links are deleted first, so the payload's Roles list fully
                    // replaces them; a null or empty list leaves the user with no roles.
                    DB.Delete<SystemRoleUsers>().Where(r => r.UserId == response.Id).ExecuteAffrows();
                    if (myUser.Roles != null && myUser.Roles.Any())
                    {
                        List<long> roleUsers = new List<long>();
                        foreach (SystemRoleUsers role in myUser.Roles)
                        {
                            // Links sent without a user id are attached to the saved user; links
                            // that already carry a user id keep that id as sent.
                            if (string.IsNullOrEmpty(role.UserId)) role.UserId = response.Id;
                            var result = DB.Insert<SystemRoleUsers>(role).ExecuteIdentity();
                            roleUsers.Add(result);
                        }
                        // Re-reads the links from the table so the response shows the stored rows
                        // with their new identities. When the payload has no roles, response.Roles
                        // is left as InsertOrUpdate returned it.
                        List<SystemRoleUsers> rolesUser = DB.Select<SystemRoleUsers>().Where(u => u.UserId == response.Id).ToList();
                        response.Roles = rolesUser;
                    }

                    // Module links follow the same replace-all rule as roles: delete every link
                    // for the user, then insert the ones in the payload.
                    DB.Delete<SystemModuleUsers>().Where(r => r.UserId == response.Id).ExecuteAffrows();
                    if (myUser.Modules != null && myUser.Modules.Any())
                    {
                        List<long> moduleUsers = new List<long>();
                        foreach (SystemModuleUsers module in myUser.Modules)
                        {
                            if (string.IsNullOrEmpty(module.UserId)) module.UserId = response.Id;
                            var result = DB.Insert<SystemModuleUsers>(module).ExecuteIdentity();
                            moduleUsers.Add(result);
                        }
                        List<SystemModuleUsers> modsUser = DB.Select<SystemModuleUsers>().Where(u => u.UserId == response.Id).ToList();
                        response.Modules = modsUser;
                    }
                });
                // The cache refresh runs on a thread-pool task that is not awaited, so the
                // response can be returned before the cached user data reflects this save.
                Task.Run(() =>
                {
                    InitialRepository.CacheService();
                });
                if (response != null)
                {
                    return this.ResponseBuilder
                        .WithRouter(Router)
                        .Success(response);
                }
            }
            catch (Exception ex) 
            {
                return this.ResponseBuilder
                    .WithRouter(Router)
                    .Error(message: ex.Message);
            }
            return this.ResponseBuilder
                .WithRouter(Router)
                .Error(message: "Create Failed");
        }

        /// <summary>
        /// Same steps as Create: deserialize, upsert, replace role and module links in one
        /// transaction, refresh the cache in the background, and return the saved user.
        /// </summary>
        public string Update()
        {
            try
            {
                Users myUser    = SerializeData.DeserializeObject<Users>(Data);
                Users? response = null;
                DB.Transaction(() =>
                {
                    response = DB.GetRepository<Users>().InsertOrUpdate(myUser);
                    // Replace-all for role links: an update sent without Roles removes all of the
                    // user's roles.
                    DB.Delete<SystemRoleUsers>().Where(r => r.UserId == response.Id).ExecuteAffrows();
                    if (myUser.Roles != null && myUser.Roles.Any())
                    {
                        List<long> roleUsers = new List<long>();
                        foreach (SystemRoleUsers role in myUser.Roles)
                        {
                            if (string.IsNullOrEmpty(role.UserId)) role.UserId = response.Id;
                            var result = DB.Insert<SystemRoleUsers>(role).ExecuteIdentity();
                            roleUsers.Add(result);
                        }
                        List<SystemRoleUsers> rolesUser = DB.Select<SystemRoleUsers>().Where(u => u.UserId == response.Id).ToList();
                        response.Roles = rolesUser;
                    }

                    // Replace-all for module links, with the same effect on an empty list as for
                    // roles.
                    DB.Delete<SystemModuleUsers>().Where(r => r.UserId == response.Id).ExecuteAffrows();
                    if (myUser.Modules != null && myUser.Modules.Any())
                    {
                        List<long> moduleUsers = new List<long>();
                        foreach (SystemModuleUsers module in myUser.Modules)
                        {
                            if (string.IsNullOrEmpty(module.UserId)) module.UserId = response.Id;
                            var result = DB.Insert<SystemModuleUsers>(module).ExecuteIdentity();
                            moduleUsers.Add(result);
                        }
                        List<SystemModuleUsers> modsUser = DB.Select<SystemModuleUsers>().Where(u => u.UserId == response.Id).ToList();
                        response.Modules = modsUser;
                    }
                });
                // Fire-and-forget cache refresh, so the cache may briefly still hold the user's
                // old data after this returns.
                Task.Run(() =>
                {
                    InitialRepository.CacheService();
                });
                if (response != null)
                {
                    return this.ResponseBuilder
                        .WithRouter(Router)
                        .Success(response);
                }
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder
                    .WithRouter(Router)
                    .Error(message: ex.Message);
            }
            return this.ResponseBuilder
                .WithRouter(Router)
                .Error(message: "Create Failed");
        }

        /// <summary>
        /// Runs the same upsert-and-relink sequence as Create and Update, so a single endpoint can
        /// handle both new and existing users.
        /// </summary>
        public string UpdateOrCreate()
        {
            try
            {
                Users myUser    = SerializeData.DeserializeObject<Users>(Data);
                Users? response = null;
                DB.Transaction(() =>
                {
                    response = DB.GetRepository<Users>().InsertOrUpdate(myUser);
                    // Existing role links are cleared before the payload's links are inserted.
                    DB.Delete<SystemRoleUsers>().Where(r => r.UserId == response.Id).ExecuteAffrows();
                    if (myUser.Roles != null && myUser.Roles.Any())
                    {
                        List<long> roleUsers = new List<long>();
                        foreach (SystemRoleUsers role in myUser.Roles)
                        {
                            if (string.IsNullOrEmpty(role.UserId)) role.UserId = response.Id;
                            var result = DB.Insert<SystemRoleUsers>(role).ExecuteIdentity();
                            roleUsers.Add(result);
                        }
                        List<SystemRoleUsers> rolesUser = DB.Select<SystemRoleUsers>().Where(u => u.UserId == response.Id).ToList();
                        response.Roles = rolesUser;
                    }

                    // Existing module links are cleared before the payload's links are inserted.
                    DB.Delete<SystemModuleUsers>().Where(r => r.UserId == response.Id).ExecuteAffrows();
                    if (myUser.Modules != null && myUser.Modules.Any())
                    {
                        List<long> moduleUsers = new List<long>();
                        foreach (SystemModuleUsers module in myUser.Modules)
                        {
                            if (string.IsNullOrEmpty(module.UserId)) module.UserId = response.Id;
                            var result = DB.Insert<SystemModuleUsers>(module).ExecuteIdentity();
                            moduleUsers.Add(result);
                        }
                        List<SystemModuleUsers> modsUser = DB.Select<SystemModuleUsers>().Where(u => u.UserId == response.Id).ToList();
                        response.Modules = modsUser;
                    }
                });
                // Background cache refresh, as in the other save methods.
                Task.Run(() =>
                {
                    InitialRepository.CacheService();
                });
                if (response != null)
                {
                    return this.ResponseBuilder
                        .WithRouter(Router)
                        .Success(response);
                }
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder
                    .WithRouter(Router)
                    .Error(message: ex.Message);
            }
            return this.ResponseBuilder
                .WithRouter(Router)
                .Error(message: "Create Failed");
        }

        /// <summary>
        /// Deletes a user and its role links unless that user is flagged read-only. The result is
        /// success with the id when at least one user row was removed, and an error otherwise.
        /// </summary>
        public string Remove(string id)
        {
            int response = 0;
            // Matches only when the id exists and IsReadOnly is 1; a missing id passes this check
            // and then fails later with "Remove Failed" because no row is deleted.
            Users? item = DB.Select<Users>().Where(item => item.Id == id)
                .Where(item => item.IsReadOnly == 1)
                .ToOne();
            if (item != null)
                return this.ResponseBuilder
                    .WithRouter(Router)
                    .Error(message: "User Is Read Only");
            else
            {
                // Both deletes run in one transaction, so the user row and its role links are
                // removed together.
                DB.Transaction(() =>
                {
                    response = DB.Delete<Users>()
                        .Where(item => item.Id == id)
                        .ExecuteAffrows();
                    DB.Delete<SystemRoleUsers>()
                        .Where(r => r.UserId == id)
                        .ExecuteAffrows();
                });
                // The cache refresh starts even when nothing was deleted.
                Task.Run(() =>
                {
                    InitialRepository.CacheService();
                });
                // The result depends only on the Users delete count; role links deleted alongside
                // it do not affect success.
                if (response > 0)
                {
                    return this.ResponseBuilder
                        .WithRouter(Router)
                        .Success(id);
                }
                else
                    return this.ResponseBuilder
                        .WithRouter(Router)
                        .Error(message: "Remove Failed");
            }
        }

        /// <summary>
        /// Finds the user who owns the PIN in the body and copies that user's modules and routers
        /// onto the cached entry of the caller identified by the request token, so the caller acts
        /// with the PIN owner's permissions.
        /// </summary>
        public string IncreasePermissionWithPin()
        {
            Users? objUser = JsonConvert.DeserializeObject<Users>(Data);
            if (objUser == null || objUser.Pin == null)
                return this.ResponseBuilder.WithRouter(Router).Error(message: "User Pin can not be null");
            else
            {
                // ToOne takes the first matching row, so if two users share a PIN the first row
                // returned is used.
                Users? user = DB.Queryable<Users>()
                    .Where(u => u.Pin == objUser.Pin)
                    .IncludeMany(u => u.Modules, then => then.Include(m => m.SystemModule))
                    .ToOne();
                if (user != null)
                {
                    // Reloads the PIN owner through UserService, and only the permissions returned
                    // here are copied below; the included modules from the query are replaced by
                    // this result.
                    user = UserService.GetUserPermissions(user.Id);


                    // The target is the caller (UserId from the constructor), not the PIN owner;
                    // if the caller is not in the cache, nothing is changed.
                    Users? exist_user = GlobalCache.UserList.Users?.FirstOrDefault(u => u.Id == UserId);
                    if (exist_user!=null)
                    {
                        exist_user.Modules          = user.Modules;
                        exist_user.SystemRouters    = user.SystemRouters;
                    }
                    // The PIN owner's own object is also appended to the cached user list.
                    GlobalCache.UserList.Users?.Add(user);
                    // Returns the caller's updated cache entry, which is null when the caller was
                    // not found in the cache.
                    return this.ResponseBuilder.WithRouter(Router).Success(exist_user);
                }
                else
                {
                    return this.ResponseBuilder.WithRouter(Router).Error(message: "User Not Found");
                }
            }
        }

        /// <summary>
        /// Barcode version of IncreasePermissionWithPin: it copies the barcode owner's modules and
        /// routers onto the caller's cached entry, but does not add the owner to the cached list.
        /// </summary>
        public string IncreasePermissionWithBarcode()
        {
            Users? objUser = JsonConvert.DeserializeObject<Users>(Data);
            if (objUser == null || objUser.Barcode == null)
                return this.ResponseBuilder.WithRouter(Router).Error(message: "User Pin can not be null");
            else
            {
                // ToOne uses the first user with a matching barcode.
                Users? user = DB.Queryable<Users>()
                    .Where(u => u.Barcode == objUser.Barcode)
                    .IncludeMany(u => u.Modules, then => then.Include(m => m.SystemModule))
                    .ToOne();
                if (user != null)
                {
                    user = UserService.GetUserPermissions(user.Id);

                    // Only the caller's cached entry is changed; a caller missing from the cache
                    // gets a success response with null data.
                    Users? exist_user = GlobalCache.UserList.Users?.FirstOrDefault(u => u.Id == UserId);
                    if (exist_user != null)
                    {
                        exist_user.Modules          = user.Modules;
                        exist_user.SystemRouters    = user.SystemRouters;
                    }
                    return this.ResponseBuilder.WithRouter(Router).Success(exist_user);
                }
                else
                {
                    return this.ResponseBuilder.WithRouter(Router).Error(message: "User Not Found");
                }
            }
        }

        /// <summary>
        /// Requires both id and PIN to match one user, then writes that user's modules and routers
        /// onto the caller's cached entry. When the body carries the caller's own id and PIN, this
        /// puts the caller's own permissions back.
        /// </summary>
        public string ClearExtraPermission()
        {
            Users? objUser = JsonConvert.DeserializeObject<Users>(Data);
            if (objUser == null || objUser.Pin == null)
                return this.ResponseBuilder.WithRouter(Router).Error(message: "User Pin can not be null");
            else
            {
                // Both filters must match the same row, so a correct PIN with a different id
                // returns "User Not Found".
                Users? user = DB.Queryable<Users>()
                    .Where(u => u.Id == objUser.Id)
                    .Where(u => u.Pin == objUser.Pin)
                    .IncludeMany(u => u.Modules, then => then.Include(m => m.SystemModule))
                    .ToOne();
                if (user != null)
                {
                    user = UserService.GetUserPermissions(user.Id);

                    // As in the other permission methods, the entry changed is the token holder's,
                    // whatever id was sent in the body.
                    Users? exist_user = GlobalCache.UserList.Users?.FirstOrDefault(u => u.Id == UserId);
                    if (exist_user != null)
                    {
                        exist_user.Modules          = user.Modules;
                        exist_user.SystemRouters    = user.SystemRouters;
                    }
                    return this.ResponseBuilder.WithRouter(Router).Success(exist_user);
                }
                else
                {
                    return this.ResponseBuilder.WithRouter(Router).Error(message: "User Not Found");
                }
            }
        }

        /// <summary>
        /// Logs in by PIN: it issues a stored JWT-based access token and returns the user with full
        /// permissions. If no user has the PIN, it falls back to the temporary support user kept in
        /// Redis.
        /// </summary>
        public string LoginWithPin()
        {
            Users? objUser = JsonConvert.DeserializeObject<Users>(Data);
            if (objUser == null || objUser.Pin == null)
                return this.ResponseBuilder.WithRouter(Router).Error(message: "User Pin can not be null");
            else
            {
                // Loads role links down to each role's permissions and module links down to each
                // module, in addition to the user row.
                Users? user = DB.Select<Users>()
                .Where(u => u.Pin == objUser.Pin)
                .IncludeMany(u => u.Roles, then => then
                    .IncludeMany(s => s.SystemRole, then2 => then2.IncludeMany(r => r.SystemRolePermission)))
                .IncludeMany(u => u.Modules, then => then.Include(m => m.SystemModule))
                .ToOne();
                if (user != null)
                {	
                    // The token payload carries only the user id and icon; permissions are not
                    // embedded in it.
                    TokenInfoModel param = new TokenInfoModel
                    {
                        UserID      = user.Id.ToString(),
                        Icon        = user.Icon,
                    };
                    // Every login inserts a new token row tied to this station and to the request
                    // Key, so earlier tokens for the same user stay valid until Logout removes
                    // them.
                    UserAccessTokens token = DB.GetRepository<UserAccessTokens>().Insert(new UserAccessTokens()
                    {
                        StationId       = StationId,
                        TokenableId     = user.Id,
                        TokenableType   = Key,
                        Name            = "app_token",
                        Token           = JWT_Token.CreateToken(param)
                    });
                    // Reads the stored token back from the table using the inserted entity as the
                    // filter, so the response contains the row as saved.
                    token = DB.Select<UserAccessTokens>().WhereDynamic(token).First();
                    UserLoginModel response = new UserLoginModel();
                    // Permissions in the response come from UserService, replacing the data loaded
                    // by the query above.
                    user = UserService.GetUserPermissions(user.Id);
                    response.User = user;
                    response.Token = token;

                    // Updates the cached entry for the logged-in user only if one exists, copying
                    // modules, routers and system permissions; no entry is added when it is
                    // missing.
                    Users? exist_user = GlobalCache.UserList.Users?.FirstOrDefault(u => u.Id == user.Id);
                    if (exist_user != null)
                    {

                    
                        exist_user.Modules          = user.Modules;
                        exist_user.SystemRouters    = user.SystemRouters;
                        exist_user.SystemPermissions= user.SystemPermissions;
                    }
                    
                    return this.ResponseBuilder.WithRouter(Router).Success(response);
                }
                else
                {
                    // A missing Redis key yields an empty string, which deserializes to null and
                    // leads to "User Not Found".
                    string data_temporary_string = CSRedisORM.DB_SYNC.Exists("TemporaryUser") ? 
                        CSRedisORM.DB_SYNC.Get("TemporaryUser") : "";
                    Users? user_temporary = JsonConvert.DeserializeObject<Users>(data_temporary_string);
                    // The temporary user is accepted only when the sent PIN equals the one stored
                    // by CreateTemporaryUser and the key has not yet expired.
                    if (user_temporary != null && objUser.Pin == user_temporary.Pin)
                    {
                        // The temporary user's id is the empty string set in CreateTemporaryUser,
                        // so this token carries an empty user id.
                        TokenInfoModel param    = new TokenInfoModel()
                        {
                            UserID              = user_temporary.Id.ToString(),
                            Icon                = user_temporary.Icon
                        };
                        // This token row is stored without a StationId, so Logout's station filter
                        // matches it from any station.
                        UserAccessTokens token_temporary = DB.GetRepository<UserAccessTokens>().Insert(new UserAccessTokens()
                        {
                            TokenableId = user_temporary.Id,
                            TokenableType = Key,
                            Name = "app_token",
                            Token = JWT_Token.CreateToken(param)
                        });
                        token_temporary = DB.Select<UserAccessTokens>().WhereDynamic(token_temporary).First();

                        user_temporary.Modules = user_temporary.Modules;
                        user_temporary.SystemRouters = user_temporary.SystemRouters;
                        UserLoginModel response = new UserLoginModel()
                        {
                            User = user_temporary,
                            Token = token_temporary
                        };
                        return this.ResponseBuilder.WithRouter(Router).Success(response);
                    }
                    else return this.ResponseBuilder.WithRouter(Router).Error(message: "User Not Found");
                }
            }
        }

        /// <summary>
        /// Barcode login: issues and stores a token as LoginWithPin does, but has no temporary-user
        /// fallback.
        /// </summary>
        public string LoginWithBarcode()
        {

            Users? objUser = JsonConvert.DeserializeObject<Users>(Data);
            if (objUser == null || objUser.Barcode == null)
                return this.ResponseBuilder.WithRouter(Router).Error(message: "User Barcode can not be null");
            else
            {
                // Loads only module links here; roles and permissions for the response come from
                // UserService below.
                Users? user = DB.Queryable<Users>()
                    .Where(u => u.Barcode == objUser.Barcode)
                    .IncludeMany(u => u.Modules, then => then.Include(m => m.SystemModule))
                    .ToOne();
                if (user != null)
                {
                    TokenInfoModel param = new TokenInfoModel
                    {
                        UserID      = user.Id.ToString(),
                        Icon        = user.Icon,
                    };
                    // Each successful scan adds another token row for the user at this station.
                    UserAccessTokens token = DB.GetRepository<UserAccessTokens>().Insert(new UserAccessTokens()
                    {
                        StationId       = StationId,
                        TokenableId     = user.Id,
                        TokenableType   = Key,
                        Name            = "app_token",
                        Token           = JWT_Token.CreateToken(param),                    
                    });
                    token = DB.Select<UserAccessTokens>().WhereDynamic(token).First();
                    UserLoginModel response = new UserLoginModel();
                    user = UserService.GetUserPermissions(user.Id);
                    response.User = user;
                    response.Token = token;

                    // Refreshes modules and routers on an existing cached entry; unlike PIN login,
                    // system permissions are not copied.
                    Users? exist_user = GlobalCache.UserList.Users?.FirstOrDefault(u => u.Id == user.Id);
                    if (exist_user != null)
                    {
                        exist_user.Modules = user.Modules;
                        exist_user.SystemRouters = user.SystemRouters;
                    }

                    return this.ResponseBuilder.WithRouter(Router).Success(response);
                }
                else
                {
                    return this.ResponseBuilder.WithRouter(Router).Error(message: "User Not Found");
                }
            }
        }

        /// <summary>
        /// Deletes the caller's tokens and reports how many rows were removed. It needs the UserId
        /// resolved in the constructor, so an unknown or missing token gives "User Not Found".
        /// </summary>
        public string Logout()
        {
            if (string.IsNullOrEmpty(UserId))
                return this.ResponseBuilder.WithRouter(Router).Error(message: "User Not Found");
            else
            {
                // Removes every token of the user at this station plus any token stored without a
                // station; for example, tokens at stations A and B plus one with no station,
                // logged out from A, delete 2 rows and leave B's.
                int response    = DB.Delete<UserAccessTokens>()
                    .Where(tk => tk.TokenableId == UserId)
                    .Where(tk => tk.StationId == StationId || string.IsNullOrEmpty(tk.StationId))
                    .ExecuteAffrows();
                // Zero deleted rows gives "Data Not Found", even though UserId was resolved.
                if (response > 0)
                {
                    return this.ResponseBuilder.WithRouter(Router).Success(response, message: "Ok");
                }
                else
                {
                    return this.ResponseBuilder.WithRouter(Router).Error(message: "Data Not Found");
                }
            }
        }
    }
}
