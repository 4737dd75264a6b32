/*
 * Process-wide static slots for two Task references, both null until assigned.
 */
using telviRo.Entity;
using telviRo.Common.DB;
namespace telviRo.Repository.GlobalCache;

public static class TaskCache
{
    public static Task AutoBatch {get;set;}
    public static Task AutoSync {get;set;}
}
