/*
 * Carries a role's id, name and description together with its SystemRolePermissions rows.
 */
using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Model
{
    public class SystemRolePermissionModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<SystemRolePermissions> Permissions { get; set; }
    }
}
