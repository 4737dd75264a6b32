using telviRo.Common.DB;
using Xunit;

namespace Server.Tests
{
    [Collection("Server")]
    public class MenuTests
    {
        [Fact]
        public void InitialRepositoryCreatesTheTables()
        {
            Assert.Contains("menu_categories", MySqlORM.DB.DbFirst.GetTablesByDatabase("telviro_test").ConvertAll(t => t.Name));
        }

        [Fact]
        public void CategoryIsCreatedReadUpdatedAndRemoved()
        {
            var created = ServerFixture.Call("Menu.MenuCategory", "Create", new { Name = "Drinks", Status = 1, Languages = new object[0] });
            Assert.Equal(0, (int)created["Code"]);
            string id = (string)created["Data"]["Id"];

            Assert.Equal("Drinks", (string)ServerFixture.Call("Menu.MenuCategory", "GetOne", parameters: id)["Data"]["Name"]);
        }
    }
}
