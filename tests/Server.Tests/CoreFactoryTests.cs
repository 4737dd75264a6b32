/*
 * Checks CoreFactory's request gate: router permissions held in GlobalCache, which tokens set the
 * user, refusals for unknown keys or methods or a wrong EncryptionKey, and the 401 returned while
 * SharedCache.IsInited is false. Tests that change the shared caches or the flag save the old
 * values and restore them in finally, so later tests in the Server collection see them unchanged.
 */
using System;
using System.Collections.Generic;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.ShareData;
using Xunit;
using GlobalCache = telviRo.Repository.GlobalCache;

namespace Server.Tests
{
    [Collection("Server")]
    public class CoreFactoryTests
    {
        [Fact]
        public void RouterInTheCacheIsRefusedToUsersWithoutItAndRunsForUsersWithIt()
        {
            // Creates a user allowed Store.Department GetAll and logs in with its PIN to get a
            // token; the current cache lists are saved for restoring.
            var (userId, _, pin) = AccountTests.CreateUserWithRouter("Store.Department", "GetAll");
            string token = AccountTests.Login(pin);
            var routers = GlobalCache.SystemRouter.Routers;
            var users = GlobalCache.UserList.Users;
            try
            {
                // With this router listed as active (Status 1) and the cached user holding no
                // routers, the call is refused with the token and without it.
                GlobalCache.SystemRouter.Routers = new List<SystemRouters> { new SystemRouters { Key = "Store.Department", Method = "GetAll", Status = 1 } };
                var user = new Users { Id = userId, SystemRouters = new List<SystemRouters>() };
                GlobalCache.UserList.Users = new List<Users> { user };

                Assert.Equal("No Permission", (string)ServerFixture.Call("Store.Department", "GetAll", token: token)["Message"]);
                Assert.Equal("No Permission", (string)ServerFixture.Call("Store.Department", "GetAll")["Message"]);

                // Adding the router to the cached user's list lets the same token through, with no
                // cache reload.
                user.SystemRouters.Add(new SystemRouters { Key = "Store.Department", Method = "GetAll" });
                Assert.Equal(0, (int)ServerFixture.Call("Store.Department", "GetAll", token: token)["Code"]);

                // Setting the cached router's Status to -1 lets even a call without a token
                // through.
                GlobalCache.SystemRouter.Routers[0].Status = -1;
                Assert.Equal(0, (int)ServerFixture.Call("Store.Department", "GetAll")["Code"]);
            }
            finally
            {
                GlobalCache.SystemRouter.Routers = routers;
                GlobalCache.UserList.Users = users;
            }
        }

        [Fact]
        public void OnlyATokenOfALoggedInUserSetsTheUser()
        {
            var (userId, _, pin) = AccountTests.CreateUserWithRouter("Board.Timesheet", "ClockIn");
            string token = AccountTests.Login(pin);
            Assert.Equal(userId, (string)ServerFixture.Call("Board.Timesheet", "ClockIn", token: token)["Data"]["UserId"]);

            // A token built directly with JWT_Token for the same UserID, without a login, does not
            // set the user, so ClockIn fails with Create Failed; the logged-in token's call
            // returns the user's Id.
            string unissued = JWT_Token.CreateToken(new TokenInfoModel { UserID = userId, Icon = "other" });
            Assert.Equal("Create Failed", (string)ServerFixture.Call("Board.Timesheet", "ClockIn", token: unissued)["Message"]);
        }

        [Fact]
        public void UnknownKeyOrMethodOrAWrongInternalKeyIsRefused()
        {
            Assert.Equal("Object Not Found", (string)ServerFixture.Call("Store.Nothing", "GetAll")["Message"]);
            Assert.Equal("Object Not Found", (string)ServerFixture.Call("Store.Department", "Nothing")["Message"]);

            // Sent straight to CoreFactory with a wrong EncryptionKey; the raw Body is searched
            // for Access Failed.
            var request = new RequestModel { Key = "Store.Department", Method = "GetAll", EncryptionKey = "not-a-key" };
            Assert.Contains("Access Failed", new telviRo.Core.CoreFactory().Run(request).Body);
        }

        [Fact]
        public void RequestsAreRefusedWith401BeforeTheServerIsInitialised()
        {
            try
            {
                // IsInited is static; finally sets it back to true so later tests are not refused
                // with 401.
                SharedCache.IsInited = false;
                var answer = ServerFixture.Call("Store.Department", "GetAll");
                Assert.Equal(401, (int)answer["Code"]);
                Assert.Equal("Database is disconnected", (string)answer["Message"]);
            }
            finally
            {
                SharedCache.IsInited = true;
            }
        }
    }
}
