/*
 * Process-wide static holders for the system router and module lists, both null until assigned.
 */
using telviRo.Entity;
using telviRo.Common.DB;
namespace telviRo.Repository.GlobalCache;

public static class SystemRouter
{
    public static List<SystemRouters> Routers { get; set; }
    public static List<SystemModules> Modules { get; set; }
}
