/*
 * Resolves users' access rights by walking link tables one query at a time. Role memberships give
 * role ids, role permissions give permission ids, and those give SystemPermissions rows, which are
 * matched to SystemPermissionRouters and then to SystemRouters. The resolved permissions and
 * routers are attached to the user entity alongside its module includes. One overload does this
 * for a single user id, and the other repeats the same chain for every user. Nothing is
 * deduplicated, so a permission reached through two roles appears twice in the lists.
 */
using System.Collections.Generic;
using System.Linq;
using U = telviRo.Entity.Users;
using telviRo.Common.DB;
using telviRo.Entity;

namespace telviRo.Repository.Services
{
    public class UserService
    {
        /// <summary>
        /// get user permissions for login
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static U GetUserPermissions(string userId)
        {
            // If no user matches, the null check below skips all permission lookups and null is
            // returned.
            var user = MySqlORM.DB.Select<U>()
                                .Where(u => u.Id == userId)
                                .IncludeMany(a => a.Modules, then => then.Include(b => b.SystemModule))
                                .ToOne();
            if (user != null)
            {
                List<SystemRoleUsers>? roles = null;
                // Each role link triggers its own query for that role's permission rows, so a user
                // in 3 roles costs 3 queries here.
                roles = MySqlORM.DB.Select<SystemRoleUsers>().Where(u => u.UserId == user.Id).ToList();
                List<SystemRolePermissions> rolePermissions = new List<SystemRolePermissions>();
                if (roles != null)
                {
                    foreach (SystemRoleUsers role in roles)
                    {
                        var srp = MySqlORM.DB.Select<SystemRolePermissions>().Where(u => u.RoleId == role.RoleId).ToList();
                        rolePermissions.AddRange(srp);
                    }
                }
                List<SystemPermissions> routerPermissions = new List<SystemPermissions>();
                // Each stage runs only when the previous stage found something, so a user with no
                // roles ends with empty SystemRouters and SystemPermissions lists rather than
                // null.
                if (rolePermissions != null && rolePermissions.Any())
                {
                    foreach (SystemRolePermissions rolePermission in rolePermissions)
                    {
                        var srp = MySqlORM.DB.Select<SystemPermissions>().Where(u => u.Id == rolePermission.PermissionId).ToList();
                        routerPermissions.AddRange(srp);
                    }

                }
                List<SystemPermissionRouters> systemRouterss = new List<SystemPermissionRouters>();
                if (routerPermissions != null && routerPermissions.Any())
                {
                    foreach (SystemPermissions rolePermission in routerPermissions)
                    {
                        // Link rows are matched on RouterId equal to the permission's id, and the
                        // next stage reads their PermissionId as a router id.
                        var srp = MySqlORM.DB.Select<SystemPermissionRouters>().Where(u => u.RouterId == rolePermission.Id).ToList();
                        systemRouterss.AddRange(srp);
                    }
                }
                List<SystemRouters> systemRouters = new List<SystemRouters>();
                if (systemRouterss != null && systemRouterss.Any())
                {
                    foreach (SystemPermissionRouters systemRouter in systemRouterss)
                    {
                        var srp = MySqlORM.DB.Select<Entity.SystemRouters>().Where(u => u.Id == systemRouter.PermissionId).ToList();
                        systemRouters.AddRange(srp);
                    }
                }

                // Both lists are assigned even when empty, replacing whatever the entity held
                // before.
                user.SystemRouters = systemRouters;
                user.SystemPermissions = routerPermissions;
            }


            return user;
        }

        /// <summary>
        /// get all users with their permissions
        /// </summary>
        /// <returns></returns>
        public static List<U> GetUserPermissions()
        {
            // Only users returned by the query are added, so an empty table gives an empty list,
            // never null.
            List<U> users = new List<U>();

            // Unlike the single-user overload, modules here include SystemModuleList collections
            // instead of one SystemModule.
            var usersList = MySqlORM.DB.Select<U>()
                                .IncludeMany(a => a.Modules, then => then.IncludeMany(b => b.SystemModuleList))
                                .ToList();
            if (usersList != null)
            {
                // roles is declared outside the loop but reassigned for each user, so no role data
                // carries over between users.
                List<SystemRoleUsers>? roles = null;
                foreach (var user in usersList)
                {
                    roles = MySqlORM.DB.Select<SystemRoleUsers>().Where(u => u.UserId == user.Id).ToList();
                    List<SystemRolePermissions> rolePermissions = new List<SystemRolePermissions>();
                    if (roles != null)
                    {

                        foreach (SystemRoleUsers role in roles)
                        {
                            // The query count grows with users times roles times permissions,
                            // since every link at every stage issues its own select.
                            var srp = MySqlORM.DB.Select<SystemRolePermissions>().Where(u => u.RoleId == role.RoleId).ToList();
                            rolePermissions.AddRange(srp);
                        }
                    }
                    List<SystemPermissions> routerPermissions = new List<SystemPermissions>();
                    if (rolePermissions != null && rolePermissions.Any())
                    {
                        foreach (SystemRolePermissions rolePermission in rolePermissions)
                        {
                            var srp = MySqlORM.DB.Select<SystemPermissions>().Where(u => u.Id == rolePermission.PermissionId).ToList();
                            routerPermissions.AddRange(srp);
                        }

                    }
                    List<SystemPermissionRouters> systemRouterss = new List<SystemPermissionRouters>();
                    if (routerPermissions != null && routerPermissions.Any())
                    {
                        foreach (SystemPermissions rolePermission in routerPermissions)
                        {
                            var srp = MySqlORM.DB.Select<SystemPermissionRouters>().Where(u => u.RouterId == rolePermission.Id).ToList();
                            systemRouterss.AddRange(srp);
                        }
                    }
                    List<SystemRouters> systemRouters = new List<SystemRouters>();
                    if (systemRouterss != null && systemRouterss.Any())
                    {
                        foreach (SystemPermissionRouters systemRouter in systemRouterss)
                        {
                            var srp = MySqlORM.DB.Select<Entity.SystemRouters>().Where(u => u.Id == systemRouter.PermissionId).ToList();
                            systemRouters.AddRange(srp);
                        }
                    }

                    user.SystemRouters = systemRouters;
                    user.SystemPermissions = routerPermissions;
                    // Each user is added only after its whole chain completes, and the list keeps
                    // the order of the initial user query.
                    users.Add(user);
                }
            }


            return users;
        }
    }
}
