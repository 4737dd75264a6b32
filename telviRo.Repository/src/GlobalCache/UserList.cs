/*
 * Process-wide static user list, read by GetAll to resolve each transaction's operator.
 */
using telviRo.Entity;
using telviRo.Common.DB;
namespace telviRo.Repository.GlobalCache;

public static class UserList
{
    public static List<Users> Users { get; set; }
}
