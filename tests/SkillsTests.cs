/*
 * Drives the admin skill pages over HTTP as a signed-in admin and checks both the responses and
 * the stored rows. Each test adds its own skills through Add, which posts the insert form with
 * SkillId 0 and then reads the new id back from the database, so later calls can target that row.
 * The tests share the Site fixture through the "Site" collection, so they run one after another
 * against one site and database. Each test uses skill names of its own so that searches see only
 * the rows it made.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace LanleRia.Tests
{
    [Collection("Site")]
    public class SkillsTests
    {
        readonly Site site;

        /// <summary>
        /// xUnit passes in the single Site instance of the "Site" collection.
        /// </summary>
        public SkillsTests(Site site)
        {
            this.site = site;
        }

        /// <summary>Adds a skill through the form; returns its id.</summary>
        async Task<string> Add(Client admin, string name, int orderNo = 0)
        {
            // A SkillId of 0 makes the form insert. The message is checked before the lookup, so a
            // failed post fails here rather than later on an empty id.
            Assert.Contains("Inserted Record Sucessfully", await admin.Post("Admin/Skills/InsertSkills", "SkillId", "0", "SkillName", name, "OrderNo", orderNo.ToString()));
            // The lookup is by name, so a name must be unique in the table for this to return the
            // id just added.
            return site.Sql("SELECT SkillId FROM Skills WHERE SkillName = '" + name + "'");
        }

        [Fact]
        public async Task ListSearchesSortsByAPropertyAndPages()
        {
            var admin = await site.SignInAdmin();
            await Add(admin, "Zeta sorting", 2);
            await Add(admin, "Zeta ordering", 1);
            // With Items=1 only one row fits on a page. Ascending order number puts "Zeta
            // ordering" (1) first, while the total still counts both matches. The lowercase sort
            // column and order are accepted.
            string page = await admin.Get("Admin/Skills?Search=Zeta&SortColumn=orderno&SortOrder=asc&Items=1");
            Assert.Contains("<td>Zeta ordering</td>", page);
            Assert.Contains("<span class=\"total\">2</span>", page);
            // Descending order puts "Zeta sorting" (2) on the single-row page of the list
            // endpoint.
            Assert.Contains("<td>Zeta sorting</td>", await admin.Get("Admin/Skills/SkillsList?Search=Zeta&SortColumn=OrderNo&SortOrder=DESC&Items=1"));
            // A sort column with text after a semicolon still returns a list that counts both
            // matches.
            Assert.Contains("<span class=\"total\">2</span>", await admin.Get("Admin/Skills/SkillsList?Search=Zeta&SortColumn=OrderNo;DROP&SortOrder=ASC"));
        }

        [Fact]
        public async Task InsertStoresANewSkillAndUpdatesAGivenOne()
        {
            var admin = await site.SignInAdmin();
            string id = await Add(admin, "Kotlin");
            // Posting an existing SkillId updates that row instead of inserting a new one.
            Assert.Contains("Updated Record Sucessfully", await admin.Post("Admin/Skills/InsertSkills", "SkillId", id, "SkillName", "Kotlin 2", "OrderNo", "4"));
            // Sql joins the columns with '|'. The same admin inserted and updated the row, so
            // Super appears in both audit columns.
            Assert.Equal("Kotlin 2|4|Super|Super", site.Sql("SELECT SkillName, OrderNo, CreatedBy, UpdatedBy FROM Skills WHERE SkillId = " + id));
        }

        [Fact]
        public async Task EditReturnsTheSkillAsJson()
        {
            var admin = await site.SignInAdmin();
            string id = await Add(admin, "Haskell", 3);
            string json = await admin.Post("Admin/Skills/EditSkills", "SkillId", id);
            // Assert.Matches reads the string as a regex, so the brace is escaped. The pattern
            // ends after OrderNo, so any later fields are allowed.
            Assert.Matches("\"type\":true,\"data\":\\{\"SkillId\":" + id + ",\"SkillName\":\"Haskell\",\"OrderNo\":3", json);
            // An id with no row gives type false.
            Assert.Contains("\"type\":false", await admin.Post("Admin/Skills/EditSkills", "SkillId", "99999"));
        }

        [Fact]
        public async Task StatusSwitchesAndTellsTheNewState()
        {
            var admin = await site.SignInAdmin();
            string id = await Add(admin, "Erlang");
            // A newly added skill starts enabled, so the first call disables it and the second
            // switches it back.
            Assert.Contains("Disable Status Successfully", await admin.Post("Admin/Skills/SkillsStatus", "SkillId", id));
            Assert.Contains("Enable Status Successfully", await admin.Post("Admin/Skills/SkillsStatus", "SkillId", id));
        }

        [Fact]
        public async Task DeleteRemovesTheSkill()
        {
            var admin = await site.SignInAdmin();
            string id = await Add(admin, "Cobol");
            Assert.Contains("Record Deleted successfully", await admin.Post("Admin/Skills/DeleteSkills", "SkillId", id));
            // A search for the deleted name afterwards counts zero rows.
            Assert.Contains("<span class=\"total\">0</span>", await admin.Get("Admin/Skills/SkillsList?Search=Cobol"));
        }

        [Fact]
        public async Task OrderNumberIsStoredAndTheListFollowsIt()
        {
            var admin = await site.SignInAdmin();
            string first = await Add(admin, "Yak first", 1);
            await Add(admin, "Yak second", 2);
            // Moving "Yak first" to 3 puts it after "Yak second" (2) in ascending order.
            // Singleline lets .* span the lines between the two cells.
            Assert.Contains("Updated OrderNo Successfully.", await admin.Post("Admin/Skills/UpdateOrderNo", "SkillId", first, "OrderNo", "3"));
            Assert.Matches(new Regex("Yak second.*Yak first", RegexOptions.Singleline), await admin.Get("Admin/Skills/SkillsList?Search=Yak&SortColumn=OrderNo&SortOrder=ASC"));
        }
    }
}
