/*
 * Process-wide static slot for a single Users record, null until assigned.
 */
using telviRo.Entity;
using telviRo.Common.Enum;
using telviRo.Common.DB;

namespace telviRo.Repository.GlobalCache;

public static class Operator
{
    public static Users User { get; set; }
}
