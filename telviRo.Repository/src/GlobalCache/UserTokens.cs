/*
 * Process-wide static list of user access tokens, which starts as an empty list rather than null.
 */
using telviRo.Entity;
using telviRo.Common.DB;
namespace telviRo.Repository.GlobalCache;

public static class UserTokens
{
    public static List<UserAccessTokens> Tokens { get; set; } = new List<UserAccessTokens>();
}
