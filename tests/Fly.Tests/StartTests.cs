/*
 * Checks that IdeaSettings.IsTokenValid refuses tokens built here as HS256 JWTs, each signed with
 * a chosen secret over claims with a chosen login and expiry dates; the cases run from empty or
 * malformed text to tokens signed correctly but failing one claim.
 */
using System;
using System.Text;
using Privemex.Framework;
using Xunit;

namespace Fly.Tests
{
    /// <summary>The start's subscription check: only a token the server signed for this login, still in force, is accepted.</summary>
    public class TokenCheckTests
    {
        /// <summary>
        /// Serializes the claims to JSON and signs them with HS256, keyed by the secret's bytes in
        /// the system's default code page.
        /// </summary>
        static string Sign(CloudUserStruct claims, string secret)
            => Jose.JWT.Encode(new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(claims), Encoding.Default.GetBytes(secret), Jose.JwsAlgorithm.HS256);

        static CloudUserStruct Claims(DateTime accountExpiry, DateTime tokenExpiry)
            => new CloudUserStruct { Login = "shop1", MachineKey = "another-machine", AccountExpiryDate = accountExpiry, TokenExpiryDate = tokenExpiry };

        [Fact]
        public void RefusesMissingForgedAndExpiredTokens()
        {
            Assert.False(IdeaSettings.IsTokenValid("shop1", "", ""));
            Assert.False(IdeaSettings.IsTokenValid("shop1", "not-a-token", ""));

            var future = DateTime.Now.AddDays(30);
            string forged = Sign(Claims(future, future), "someone-else.shop1");
            Assert.False(IdeaSettings.IsTokenValid("shop1", forged, ""));

            string expiredAccount = Sign(Claims(DateTime.Now.AddDays(-1), future), "<shared-secret>.shop1");
            Assert.False(IdeaSettings.IsTokenValid("shop1", expiredAccount, ""));

            string expiredToken = Sign(Claims(future, DateTime.Now.AddMinutes(-5)), "<shared-secret>.shop1");
            Assert.False(IdeaSettings.IsTokenValid("shop1", expiredToken, ""));

            // Signed with the shop2 secret and checked for shop2, but Claims always writes Login
            // "shop1", so the login in the token does not match.
            string otherLogin = Sign(Claims(future, future), "<shared-secret>.shop2");
            Assert.False(IdeaSettings.IsTokenValid("shop2", otherLogin, ""));

            // Correct secret, login and future dates: refused only because the MachineKey that
            // Claims writes does not match the machine key passed in.
            string otherMachine = Sign(Claims(future, future), "<shared-secret>.shop1");
            Assert.False(IdeaSettings.IsTokenValid("shop1", otherMachine, ""));
        }
    }
}
