/*
 * Tests the Systems and Template keys, mostly through Manage. Manage creates a row, checks one
 * field against what was sent, updates through a callback given the new Id, checks the field
 * again, removes the row and expects "Get Item Failed". The other tests cover sort order, role
 * links, the cloud token written to the INI settings, and uploads landing under
 * www/web/uploads/<yyyyMMdd> beside the test binaries.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using telviRo.Common.Helper;
using Xunit;

namespace Server.Tests
{
    [Collection("Server")]
    public class SystemTests
    {
        /// <summary>
        /// Returns the first 8 hex characters of a new Guid.
        /// </summary>
        private static string Tag() => Guid.NewGuid().ToString("N").Substring(0, 8);

        // Create, read, update and remove one row of a Systems/Template class, checking `field` after each step.
        private static void Manage(string key, object created, Func<string, object> updated, string field)
        {
            var answer = ServerFixture.Call(key, "Create", created);
            Assert.Equal(0, (int)answer["Code"]);
            string id = (string)answer["Data"]["Id"];
            // The sent value and the stored value are compared as JSON tokens taken from the same
            // field name.
            Assert.Equal(JObject.FromObject(created)[field], ServerFixture.Call(key, "GetOne", parameters: id)["Data"][field]);

            // The callback receives the new Id, so the update body can target the row just
            // created.
            var changed = updated(id);
            Assert.Equal(0, (int)ServerFixture.Call(key, "Update", changed)["Code"]);
            Assert.Equal(JObject.FromObject(changed)[field], ServerFixture.Call(key, "GetOne", parameters: id)["Data"][field]);

            Assert.Equal(0, (int)ServerFixture.Call(key, "Remove", parameters: id)["Code"]);
            // After Remove, GetOne must answer with this message.
            Assert.Equal("Get Item Failed", (string)ServerFixture.Call(key, "GetOne", parameters: id)["Message"]);
        }

        [Fact]
        public void LanguagesAreManagedAndSorted()
        {
            string t = Tag();
            Manage("Systems.Language", new { Name = "L" + t, Code = "l" + t, Status = 1 }, id => new { Id = id, Name = "M" + t, Code = "m" + t, Status = 1 }, "Name");

            // A separate row is created with Sort 1; SortItems then sets it to 7. This row is not
            // removed.
            string a = (string)ServerFixture.Call("Systems.Language", "Create", new { Name = "A" + t, Sort = 1 })["Data"]["Id"];
            Assert.Equal(0, (int)ServerFixture.Call("Systems.Language", "SortItems", new[] { new { Id = a, Sort = 7 } })["Code"]);
            Assert.Equal(7, (int)ServerFixture.Call("Systems.Language", "GetOne", parameters: a)["Data"]["Sort"]);
        }

        [Fact]
        public void ModulesAreManagedAndSorted()
        {
            string t = Tag();
            Manage("Systems.Module", new { Name = "Mod" + t, Path = "/m", Status = 1 }, id => new { Id = id, Name = "Mod2" + t, Path = "/m2", Status = 1 }, "Name");

            string a = (string)ServerFixture.Call("Systems.Module", "Create", new { Name = "S" + t, Sort = 1 })["Data"]["Id"];
            Assert.Equal(0, (int)ServerFixture.Call("Systems.Module", "SortItems", new[] { new { Id = a, Sort = 5 } })["Code"]);
            Assert.Equal(5, (int)ServerFixture.Call("Systems.Module", "GetOne", parameters: a)["Data"]["Sort"]);
        }

        [Fact]
        public void RoutersAreManaged()
        {
            string t = Tag();
            // Key and Method name another router. The checked field is Method, which changes from
            // GetAll to GetOne.
            Manage("Systems.Router", new { Name = "R" + t, Key = "Store.Department", Method = "GetAll", Status = 1 }, id => new { Id = id, Name = "R2" + t, Key = "Store.Department", Method = "GetOne", Status = 1 }, "Method");
        }

        [Fact]
        public void RolesHoldTheirPermissionsAndUsers()
        {
            string t = Tag();
            // Router links are sent under Permissions and come back under SystemPermissionRouter.
            string permission = (string)ServerFixture.Call("Systems.Permission", "Create", new { Group = "g", Title = "P" + t, Permissions = new[] { new { PermissionId = "router-" + t } } })["Data"]["Id"];
            Assert.Equal("router-" + t, (string)ServerFixture.Call("Systems.Permission", "GetOne", parameters: permission)["Data"]["SystemPermissionRouter"][0]["PermissionId"]);

            string role = (string)ServerFixture.Call("Systems.Role", "Create", new { Name = "Role" + t, Permissions = new[] { new { PermissionId = permission } } })["Data"]["Id"];
            Assert.Equal("Role" + t, (string)ServerFixture.Call("Systems.Role", "GetOne", parameters: role)["Data"]["Name"]);
            // The role's single RolePermission row must point at the permission.
            Assert.Equal(permission, (string)ServerFixture.Call("Systems.RolePermission", "GetByRoleId", parameters: role)["Data"].Single()["PermissionId"]);
            // The update sends no Permissions.
            Assert.Equal(0, (int)ServerFixture.Call("Systems.Role", "Update", new { Id = role, Name = "Role" + t })["Code"]);
            // The role's permission links must now be empty, so an update without Permissions
            // clears them.
            Assert.Empty(ServerFixture.Call("Systems.RolePermission", "GetByRoleId", parameters: role)["Data"]);

            // Roles sent with a new user must show up as a RoleUser row of that role.
            string user = (string)ServerFixture.Call("Account.User", "Create", new { Name = "U" + t, Pin = "r" + t, Roles = new[] { new { RoleId = role } } })["Data"]["Id"];
            Assert.Equal(user, (string)ServerFixture.Call("Systems.RoleUser", "GetByRoleId", parameters: role)["Data"].Single()["UserId"]);

            // Only the role is removed; the user and the permission remain.
            Assert.Equal(0, (int)ServerFixture.Call("Systems.Role", "Remove", parameters: role)["Code"]);
            Assert.Equal("Get Item Failed", (string)ServerFixture.Call("Systems.Role", "GetOne", parameters: role)["Message"]);
        }

        [Fact]
        public void DictionariesAreManaged()
        {
            string t = Tag();
            Manage("Systems.LanguageDictionary", new { LanguageId = "1", Key = "k" + t, Value = "Hello" }, id => new { Id = id, LanguageId = "1", Key = "k" + t, Value = "Hi" }, "Value");
            // The two dictionaries differ in shape: LanguageId is a string in one, and Language is
            // an int in the other.
            Manage("Template.LanguageDictionary", new { Key = "k" + t, Language = 1, Value = "Total" }, id => new { Id = id, Key = "k" + t, Language = 1, Value = "Sum" }, "Value");
        }

        [Fact]
        public void CloudTokenIsWrittenToTheSettings()
        {
            // Saves the previous token; finally writes it back, or an empty string if it was null.
            string before = INIFileHelper.IniReadValue("SETTING", "CloudToken");
            try
            {
                // The body is the raw token text, not JSON, and Run is called without a send
                // callback.
                var request = new telviRo.Model.RequestModel { Key = "Systems.Cloudbase", Method = "SetCloudToken", Body = "cloud-" + Tag() };
                // The check is a substring test on the raw reply text.
                Assert.Contains("\"Code\":0", new telviRo.Core.CoreFactory().Run(request).Body);
                Assert.Equal(request.Body, INIFileHelper.IniReadValue("SETTING", "CloudToken"));
            }
            finally
            {
                INIFileHelper.IniWriteValue("SETTING", "CloudToken", before ?? string.Empty);
            }
        }

        [Fact]
        public void UploadsLandInTheWebFolderOfTheDayUnderTheAnsweredName()
        {
            var png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3, 4 };
            string source = Path.Combine(Path.GetTempPath(), Tag() + ".txt");
            File.WriteAllText(source, "hello");
            // One upload is sent as a base64 data URI of the byte array, the other as the path of
            // a temporary text file.
            var uploads = new[]
            {
                (ServerFixture.Call("Systems.FileManage", "UploadByBase64", "data:image/png;base64," + Convert.ToBase64String(png)), png),
                (ServerFixture.Call("Systems.FileManage", "UploadByPath", source), File.ReadAllBytes(source))
            };
            foreach (var (answer, content) in uploads)
            {
                // Data is a path; only its file name is used to find the copy in today's folder.
                string name = Path.GetFileName((string)answer["Data"]);
                // The stored file's bytes must equal what was sent.
                Assert.Equal(content, File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "www", "web", "uploads", DateTime.Now.ToString("yyyyMMdd"), name)));
            }
        }

        [Fact]
        public void AScreenImageWhoseUploadIsGoneIsRestoredToTheWebFolder()
        {
            System.Threading.Thread.Sleep(1000); // uploads are named by the second: keep this one's name its own
            // The trailing bytes differ from those of the other upload test.
            var png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 5, 6, 7, 8 };
            string name = Path.GetFileName((string)ServerFixture.Call("Systems.FileManage", "UploadByBase64", "data:image/png;base64," + Convert.ToBase64String(png))["Data"]);
            string day = DateTime.Now.ToString("yyyyMMdd");
            // The record stores the path relative to the web folder: "uploads/<day>/<name>".
            string image = "uploads/" + day + "/" + name;
            string file = Path.Combine(AppContext.BaseDirectory, "www", "web", "uploads", day, name);
            Assert.Equal(0, (int)ServerFixture.Call("Setting.Images", "Create", new { Title = "screen" + Tag(), Image = image, Sort = 1, Status = 1 })["Code"]);
            // Removes the uploaded file after the record exists, so only the record still refers
            // to it.
            File.Delete(file);

            // Calls GetAll up to 50 times, 200 ms apart (about 10 seconds in all), until the file
            // reappears; this allows for a restore that is not immediate.
            for (int i = 0; i < 50 && !File.Exists(file); i++)
            {
                ServerFixture.Call("Setting.Images", "GetAll");
                System.Threading.Thread.Sleep(200);
            }
            // The restored file must have the bytes that were uploaded.
            Assert.Equal(png, File.ReadAllBytes(file));
        }
    }
}
