/*
 * Holds the fields for a login token; JWT_Token.CreateToken writes UserID and Icon into the token.
 */
namespace telviRo.Common.Helper
{
    /// <summary>
    /// 登录令牌的内容
    /// </summary>
    public class TokenInfoModel
    {
        public string UserID { get; set; }
        /// <summary>
        /// Not included in the token by CreateToken.
        /// </summary>
        public string Password { get; set; }
        public string Icon { get; set; }
    }
}
