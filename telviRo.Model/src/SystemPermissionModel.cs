/*
 * Groups a permission's id, group, title and description with the SystemPermissionRouters entries
 * it covers.
 */
using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Model
{
    public class SystemPermissionModel
    {
        public string Id { get; set; }
        public string Group { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public List<SystemPermissionRouters> Permissions { get; set; }
    }
}
