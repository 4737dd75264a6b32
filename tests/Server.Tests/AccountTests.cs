/*
 * Exercises the server's user, login, timesheet, shift, permission and payroll calls through
 * ServerFixture.Call. Each call returns a JSON reply whose Code is 0 on success or whose Message
 * names the refusal. Where a state cannot be made through calls, or a side effect must be seen,
 * tests insert or read rows directly through MySqlORM. Names, PINs and barcodes carry a random
 * eight-character tag so that repeated runs do not clash in the database. xUnit runs the tests of
 * the Server collection one after another.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using telviRo.Common.DB;
using System.Collections.Generic;
using telviRo.Entity;
using telviRo.Repository.Services;
using GlobalCache = telviRo.Repository.GlobalCache;
using Xunit;

namespace Server.Tests
{
    [Collection("Server")]
    public class AccountTests
    {
        // A user that a role grants one router (router -> permission -> role -> user), with a unique PIN and barcode.
        internal static (string UserId, string RouterId, string Pin) CreateUserWithRouter(string key, string method)
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // The permission lists the router id under PermissionId, and the role lists the
            // permission id the same way; each id is read from Data.Id of the Create reply.
            string routerId = (string)ServerFixture.Call("Systems.Router", "Create", new { Name = "r" + tag, Key = key, Method = method, Status = 1 })["Data"]["Id"];
            string permissionId = (string)ServerFixture.Call("Systems.Permission", "Create", new { Group = "g", Title = "p" + tag, Permissions = new[] { new { PermissionId = routerId } } })["Data"]["Id"];
            string roleId = (string)ServerFixture.Call("Systems.Role", "Create", new { Name = "role" + tag, Permissions = new[] { new { PermissionId = permissionId } } })["Data"]["Id"];
            var user = ServerFixture.Call("Account.User", "Create", new { Name = "u" + tag, Pin = "p" + tag, Barcode = "b" + tag, Status = 1, Roles = new[] { new { RoleId = roleId } } });
            // Only the user creation's Code is asserted.
            Assert.Equal(0, (int)user["Code"]);
            // The PIN is returned so tests can log in; the barcode is not.
            return ((string)user["Data"]["Id"], routerId, "p" + tag);
        }

        /// <summary>
        /// Logs in with a PIN, at a station when one is given, and asserts success. It returns
        /// Data.Token.Token, the string that later calls pass as token.
        /// </summary>
        internal static string Login(string pin, string stationId = null)
        {
            var login = ServerFixture.Call("Account.User", "LoginWithPin", new { Pin = pin }, stationId: stationId);
            Assert.Equal(0, (int)login["Code"]);
            return (string)login["Data"]["Token"]["Token"];
        }

        [Fact]
        public void UserIsCreatedReadUpdatedAndRemoved()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string id = (string)ServerFixture.Call("Account.User", "Create", new { Name = "Ann" + tag, Pin = "a" + tag, Status = 1 })["Data"]["Id"];
            // GetOne takes the id as its parameters argument rather than as a body.
            Assert.Equal("Ann" + tag, (string)ServerFixture.Call("Account.User", "GetOne", parameters: id)["Data"]["Name"]);

            Assert.Equal(0, (int)ServerFixture.Call("Account.User", "Update", new { Id = id, Name = "Bea" + tag, Pin = "a" + tag, Status = 1 })["Code"]);
            Assert.Equal("Bea" + tag, (string)ServerFixture.Call("Account.User", "GetOne", parameters: id)["Data"]["Name"]);

            Assert.Equal(0, (int)ServerFixture.Call("Account.User", "Remove", parameters: id)["Code"]);
            // After Remove, GetOne fails with this message instead of returning the user.
            Assert.Equal("Get Item Failed", (string)ServerFixture.Call("Account.User", "GetOne", parameters: id)["Message"]);
        }

        [Fact]
        public void ReadOnlyUserIsNotRemoved()
        {
            // The row goes straight into the database with IsReadOnly = 1, a value that no Create
            // call in these tests sets.
            var user = new Users { Name = "Owner", Pin = Guid.NewGuid().ToString("N").Substring(0, 8), Status = 1, IsReadOnly = 1 };
            MySqlORM.DB.GetRepository<Users>().Insert(user);

            Assert.Equal("User Is Read Only", (string)ServerFixture.Call("Account.User", "Remove", parameters: user.Id)["Message"]);
            // Checks that the row is still there, not only that the refusal message came back.
            Assert.NotNull(MySqlORM.DB.Select<Users>().Where(u => u.Id == user.Id).ToOne());
        }

        [Fact]
        public void LoginWithPinGivesATokenAndTheRoutersOfTheRolesAndLogoutEndsIt()
        {
            var (userId, routerId, pin) = CreateUserWithRouter("Store.Department", "GetAll");
            var login = ServerFixture.Call("Account.User", "LoginWithPin", new { Pin = pin }, stationId: "st-login");
            Assert.Equal(0, (int)login["Code"]);
            Assert.Equal(userId, (string)login["Data"]["User"]["Id"]);
            // The router granted through the role chain shows up in the user's SystemRouters.
            Assert.Contains(routerId, login["Data"]["User"]["SystemRouters"].Select(r => (string)r["Id"]));
            string token = (string)login["Data"]["Token"]["Token"];

            Assert.Equal(0, (int)ServerFixture.Call("Account.User", "Logout", token: token, stationId: "st-login")["Code"]);
            // Logout deletes the token row, so a second logout with the same token finds no user.
            Assert.Null(MySqlORM.DB.Select<UserAccessTokens>().Where(t => t.Token == token).ToOne());
            Assert.Equal("User Not Found", (string)ServerFixture.Call("Account.User", "Logout", token: token, stationId: "st-login")["Message"]);
        }

        [Fact]
        public void LoginWithBarcodeGivesAToken()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string id = (string)ServerFixture.Call("Account.User", "Create", new { Name = "Cy", Pin = "c" + tag, Barcode = "B" + tag, Status = 1 })["Data"]["Id"];

            var login = ServerFixture.Call("Account.User", "LoginWithBarcode", new { Barcode = "B" + tag });
            Assert.Equal(0, (int)login["Code"]);
            Assert.Equal(id, (string)login["Data"]["User"]["Id"]);
            // The token row's TokenableId points at the user who logged in.
            Assert.Equal(id, (string)MySqlORM.DB.Select<UserAccessTokens>().Where(t => t.Token == (string)login["Data"]["Token"]["Token"]).ToOne().TokenableId);
        }

        [Fact]
        public void LoginIsRefusedWithoutOrWithAnUnknownPinOrBarcode()
        {
            // A body without Pin, or a barcode login without Barcode, gets its own message; an
            // unknown random value gets User Not Found.
            Assert.Equal("User Pin can not be null", (string)ServerFixture.Call("Account.User", "LoginWithPin", new { Name = "x" })["Message"]);
            Assert.Equal("User Not Found", (string)ServerFixture.Call("Account.User", "LoginWithPin", new { Pin = Guid.NewGuid().ToString("N") })["Message"]);
            Assert.Equal("User Barcode can not be null", (string)ServerFixture.Call("Account.User", "LoginWithBarcode", new { Pin = "x" })["Message"]);
            Assert.Equal("User Not Found", (string)ServerFixture.Call("Account.User", "LoginWithBarcode", new { Barcode = Guid.NewGuid().ToString("N") })["Message"]);
        }

        [Fact]
        public void TemporaryUserLogsInWithItsPin()
        {
            var temporary = ServerFixture.Call("Account.User", "CreateTemporaryUser");
            Assert.Equal(0, (int)temporary["Code"]);

            // The temporary user's PIN comes back in the creation reply, and logging in with it
            // yields a user named Customer Support.
            var login = ServerFixture.Call("Account.User", "LoginWithPin", new { Pin = (string)temporary["Data"]["Pin"] });
            Assert.Equal(0, (int)login["Code"]);
            Assert.Equal("Customer Support", (string)login["Data"]["User"]["Name"]);
        }

        [Fact]
        public void ClockInAndOutMakeATimesheetOfTheLoggedInUser()
        {
            var (userId, _, pin) = CreateUserWithRouter("Board.Timesheet", "ClockIn");
            string token = Login(pin);

            // ClockIn gets no body: the timesheet's user comes from the token.
            var clockIn = ServerFixture.Call("Board.Timesheet", "ClockIn", token: token);
            Assert.Equal(0, (int)clockIn["Code"]);
            Assert.Equal(userId, (string)clockIn["Data"]["UserId"]);

            var clockOut = ServerFixture.Call("Board.Timesheet", "ClockOut", parameters: (string)clockIn["Data"]["Id"], token: token);
            Assert.Equal(0, (int)clockOut["Code"]);
            Assert.NotNull((DateTime?)clockOut["Data"]["ClockOut"]);
            // Clock-out follows clock-in at once, so TotalHours comes back as "0".
            Assert.Equal("0", (string)clockOut["Data"]["TotalHours"]);
        }

        [Fact]
        public void ShiftIsOpenedOnceAndClosed()
        {
            string station = "st-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // A new station per test keeps this test's shift state apart from other tests.
            MySqlORM.DB.GetRepository<SettingStations>().Insert(new SettingStations { Id = station, Name = "Till " + station });
            var (_, _, pin) = CreateUserWithRouter("Board.Shift", "ShiftIn");
            string token = Login(pin, station);

            // The station goes both into the stationId query parameter and into the call's
            // station.
            var shiftIn = ServerFixture.Call("Board.Shift", "ShiftIn", parameters: "stationId=" + station, token: token, stationId: station);
            Assert.Equal(0, (int)shiftIn["Code"]);
            Assert.Equal(1, (int)ServerFixture.Call("Board.Shift", "ShiftStatus", parameters: "stationId=" + station, token: token, stationId: station)["Data"]);
            Assert.Equal("Shift In Already", (string)ServerFixture.Call("Board.Shift", "ShiftIn", parameters: "stationId=" + station, token: token, stationId: station)["Message"]);

            var shiftOut = ServerFixture.Call("Board.Shift", "ShiftOut", new { AuditTotal = 0 }, token: token, stationId: station);
            Assert.Equal(0, (int)shiftOut["Code"]);
            // After ShiftOut the stored shift has Status 1 and ShiftStatus for the station reads
            // 0, even without a token. A second ShiftOut is then refused.
            Assert.Equal(1, (int)ServerFixture.Call("Board.Shift", "GetOne", parameters: (string)shiftIn["Data"]["Id"])["Data"]["Status"]);
            Assert.Equal(0, (int)ServerFixture.Call("Board.Shift", "ShiftStatus", parameters: "stationId=" + station, stationId: station)["Data"]);
            Assert.Equal("Shift Out Already", (string)ServerFixture.Call("Board.Shift", "ShiftOut", new { AuditTotal = 0 }, token: token, stationId: station)["Message"]);
        }
        [Fact]
        public void ManagerPinRaisesThePermissionsOfTheLoggedInUserUntilCleared()
        {
            // The user holds only Systems.Router GetOne; the manager, whose PIN is used later,
            // holds GetAll.
            var (userId, _, pin) = CreateUserWithRouter("Systems.Router", "GetOne");
            var (_, _, managerPin) = CreateUserWithRouter("Systems.Router", "GetAll");
            string token = Login(pin);
            // Both cached lists are saved here and put back in finally, because the test replaces
            // them with a cache holding only the GetAll router and this user's permissions.
            var routers = GlobalCache.SystemRouter.Routers;
            var users = GlobalCache.UserList.Users;
            try
            {
                GlobalCache.SystemRouter.Routers = new List<SystemRouters> { new SystemRouters { Key = "Systems.Router", Method = "GetAll", Status = 1 } };
                GlobalCache.UserList.Users = new List<Users> { UserService.GetUserPermissions(userId) };
                // Without GetAll, the user's own token is refused.
                Assert.Equal("No Permission", (string)ServerFixture.Call("Systems.Router", "GetAll", token: token)["Message"]);

                // The manager's PIN, sent with the user's token, lets that same token call GetAll.
                Assert.Equal(0, (int)ServerFixture.Call("Account.User", "IncreasePermissionWithPin", new { Pin = managerPin }, token: token)["Code"]);
                Assert.Equal(0, (int)ServerFixture.Call("Systems.Router", "GetAll", token: token)["Code"]);

                // Clearing needs the user's own Id and PIN, and with the manager's PIN it answers
                // User Not Found. After a proper clear, GetAll is refused again.
                Assert.Equal("User Not Found", (string)ServerFixture.Call("Account.User", "ClearExtraPermission", new { Id = userId, Pin = managerPin }, token: token)["Message"]);
                Assert.Equal(0, (int)ServerFixture.Call("Account.User", "ClearExtraPermission", new { Id = userId, Pin = pin }, token: token)["Code"]);
                Assert.Equal("No Permission", (string)ServerFixture.Call("Systems.Router", "GetAll", token: token)["Message"]);
            }
            finally
            {
                GlobalCache.SystemRouter.Routers = routers;
                GlobalCache.UserList.Users = users;
            }
        }

        [Fact]
        public void PayrollPaysTheClockedHoursAtTheUsersRate()
        {
            var user = new Users { Name = "Pay" + Guid.NewGuid().ToString("N").Substring(0, 8), Status = 1 };
            MySqlORM.DB.GetRepository<Users>().Insert(user);
            MySqlORM.DB.GetRepository<UserSalaries>().Insert(new UserSalaries { UserId = user.Id, Title = "Hourly", Rate = 20m });
            var now = DateTime.Now;
            // A closed timesheet from three hours ago to thirty minutes ago is 2.5 hours; the
            // second timesheet has no ClockOut and adds nothing.
            MySqlORM.DB.GetRepository<BoardTimesheets>().Insert(new BoardTimesheets { UserId = user.Id, OperatorName = user.Name, ClockIn = now.AddHours(-3), ClockOut = now.AddMinutes(-30), Status = 1 });
            MySqlORM.DB.GetRepository<BoardTimesheets>().Insert(new BoardTimesheets { UserId = user.Id, OperatorName = user.Name, ClockIn = now, Status = 1 });

            var payroll = ServerFixture.Call("Account.UserPayrollSummary", "GeneratePayroll");
            Assert.Equal(0, (int)payroll["Code"]);
            // 2.5 hours at the rate of 20 gives a pay of 50, found under the user's id as the
            // first entry.
            Assert.Equal(50m, (decimal)payroll["Data"][user.Id][0]["Pay"]);
            // GeneratePayroll also stores a payroll row holding the same 2.5 hours.
            Assert.Equal(2.5m, MySqlORM.DB.Select<UserPayrolls>().Where(p => p.UserId == user.Id).ToOne().Hours);
        }
    }
}
