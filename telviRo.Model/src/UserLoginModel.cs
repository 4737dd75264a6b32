/*
 * Pairs a Users entity with a UserAccessTokens entity as a login result.
 */
using telviRo.Entity;

namespace telviRo.Model
{
    public class UserLoginModel
    {
        public Users User { get; set; }
        public UserAccessTokens Token { get; set; }
    }
}
