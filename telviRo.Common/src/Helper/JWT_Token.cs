/*
 * Issues and reads HS256-signed tokens that carry a user id and an icon; both methods share one
 * signing key.
 */
using System.Collections.Generic;
using JWT.Algorithms;
using JWT.Builder;

namespace telviRo.Common.Helper
{
    public static class JWT_Token
    {
        /// <summary>
        /// Both methods sign and verify with this key, so changing it makes every token already
        /// issued fail verification.
        /// </summary>
        private const string Secret = "telviRo.uServeRetail.AppToken";

        public static string CreateToken(TokenInfoModel info)
        {
            // The claims are UserID, Icon and iat in Unix seconds. The model's Password is not put
            // in the token.
            return JwtBuilder.Create()
                .WithAlgorithm(new HMACSHA256Algorithm())
                .WithSecret(Secret)
                .AddClaim(nameof(info.UserID), info.UserID)
                .AddClaim(nameof(info.Icon), info.Icon)
                .AddClaim("iat", System.DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                .Encode();
        }

        /// <summary>
        /// 令牌中的用户 id
        /// </summary>
        public static string GetToken(string token)
        {
            var claims = JwtBuilder.Create()
                .WithAlgorithm(new HMACSHA256Algorithm())
                .WithSecret(Secret)
                .MustVerifySignature()
                .Decode<Dictionary<string, object>>(token);
            // Decode checks the signature first and throws on a mismatch. Returns null when the
            // UserID claim is absent or null.
            return claims.TryGetValue(nameof(TokenInfoModel.UserID), out object id) ? id?.ToString() : null;
        }
    }
}
