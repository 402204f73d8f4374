/*
 * Exercises the admin user pages over HTTP: the filtered list, adding, editing, viewing, password
 * changes, status, deletion, role access and the availability checks. Most tests first create a
 * user through site.CreateUser, which returns the mailed password, and then sign in as admin. They
 * act on that user by its numeric UserId, read straight from the Users table, or by the uid token
 * taken from the Edit link in the list. Every test uses its own email address, so searches and
 * lookups see only its rows. Results are checked in the returned HTML or JSON, in the URL after
 * redirects, or in table rows read through site.Sql.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace LanleRia.Tests
{
    [Collection("Site")]
    public class UsersTests
    {
        readonly Site site;

        public UsersTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// Reads the numeric UserId for an email from the database rather than from the pages.
        /// </summary>
        string Id(string email)
        {
            return site.Sql("SELECT UserId FROM Users WHERE Email = '" + email + "'");
        }

        /// <summary>The uid of the user's Edit link in the list.</summary>
        static async Task<string> Uid(Client admin, string email)
        {
            // Takes the first Edit link in the search result. When nothing matches, the group is
            // empty and the result is an empty string.
            return Regex.Match(await admin.Get("Admin/Users/UserList?Search=" + email), "EditUsers\\?uid=([^\"]+)").Groups[1].Value;
        }

        [Fact]
        public async Task ListFiltersSortsAndPages()
        {
            await site.CreateUser("Lana", "lana@test.local");
            await site.CreateUser("Lena", "lena@test.local");
            var admin = await site.SignInAdmin();
            // "na%40test" is the URL-encoded "na@test", which matches both lana and lena.
            // Descending first name with one item per page puts Lena on page 1 and Lana on page 2.
            string list = "Admin/Users/UserList?Search=na%40test&SortColumn=FirstName&SortOrder=DESC&Items=1";
            // New users hold role 32 and are not activated, so these filters keep both matches.
            string page = await admin.Get(list + "&RoleIds=32&IsActivated=0");
            Assert.Contains("<td>Lena Tester</td>", page);
            Assert.Contains("<span class=\"total\">2</span>", page);
            Assert.Contains("<td>Lana Tester</td>", await admin.Get(list + "&PageNo=2"));
            // Role 1, or IsActivated=1, drops the total to zero.
            Assert.Contains("<span class=\"total\">0</span>", await admin.Get(list + "&RoleIds=1"));
            Assert.Contains("<span class=\"total\">0</span>", await admin.Get(list + "&IsActivated=1"));
            // The users page lists 32 as the Student option, which ties the filter value above to
            // that role.
            Assert.Contains("<option value=\"32\">Student</option>", await admin.Get("Admin/Users"));
        }

        [Fact]
        public async Task AddStoresAStudentWithItsRowsAndMailsItsPassword()
        {
            string password = await site.CreateUser("Ada", "ada@test.local");
            string id = Id("ada@test.local");
            // A new user is stored approved, with IsLockedOut 1, not activated and in the Student
            // role.
            Assert.Equal("1|1|0|Student", site.Sql("SELECT IsApproved, IsLockedOut, IsActivated, RoleName FROM UserDetails WHERE UserId = " + id));
            // RegistrationGUID holds a 36-character string of hex digits and dashes.
            Assert.Matches("^[-0-9a-f]{36}$", site.Sql("SELECT RegistrationGUID FROM Users WHERE UserId = " + id));
            Assert.Equal("BSc|Uni", site.Sql("SELECT Qualification, Institute FROM UserEducations WHERE UserId = " + id));
            Assert.Equal("Acme|Developer", site.Sql("SELECT Company, Designation FROM UserEmploymentHistory WHERE UserId = " + id));
            // A successful sign-in lands on /Admin/PageDetails/Index/46, which these tests use as
            // the mark of success.
            Assert.Equal("/Admin/PageDetails/Index/46", (await site.SignIn("ada@test.local", password)).Url);

            var admin = await site.SignInAdmin();
            // CreateUser with an existing UserId updates that user and redirects to its edit page,
            // which then shows the new first name.
            await admin.Post("Admin/Users/CreateUser", "UserId", id, "FirstName", "Adele", "Email", "ada@test.local");
            Assert.StartsWith("/Admin/Users/EditUsers?uid=", admin.Url);
            Assert.Contains("value=\"Adele\"", await admin.Get(admin.Url));

            // Without a UserId a new user is created, and the given Password is the one that works
            // at sign-in.
            await admin.Post("Admin/Users/CreateUser", "FirstName", "Pia", "Email", "pia@test.local", "Password", "Given123");
            Assert.Equal("/Admin/PageDetails/Index/46", (await site.SignIn("pia@test.local", "Given123")).Url);
        }

        [Fact]
        public async Task EditAndViewShowTheUserAndUpdateRefusesATakenEmail()
        {
            await site.CreateUser("Eve", "eve@test.local");
            var admin = await site.SignInAdmin();
            string uid = await Uid(admin, "eve@test.local");
            Assert.Contains("value=\"eve@test.local\"", await admin.Get("Admin/Users/EditUsers?uid=" + uid));
            string id = Id("eve@test.local");
            // Changing the email to one that another account holds is refused with this message.
            Assert.Contains("We have a account with email.", await admin.Post("Admin/Users/UpdateUser", "UserId", id, "FirstName", "Eve", "Email", Site.Admin));
            // Keeping the user's own email passes the check.
            Assert.Contains("Updated details successfully.", await admin.Post("Admin/Users/UpdateUser", "UserId", id, "FirstName", "Evelyn", "LastName", "Tester", "Email", "eve@test.local"));
            string view = await admin.Get("Admin/Users/ViewUsers?uid=" + uid);
            Assert.Contains("<h1>Evelyn Tester</h1>", view);
            Assert.Contains("Roles: Student", view);
        }

        [Fact]
        public async Task SetPasswordStoresItEncryptedAndReturnsOnlyToALocalUrl()
        {
            await site.CreateUser("Sam", "sam@test.local");
            var admin = await site.SignInAdmin();
            string id = Id("sam@test.local");
            // A local ReturnUrl is followed after the change.
            await admin.Post("Admin/Users/ChangePassword", "UserId", id, "NewPassword", "Chosen12", "ReturnUrl", "/Admin/Users/AddUser");
            Assert.Equal("/Admin/Users/AddUser", admin.Url);
            // An absolute URL to another host is not followed. The response lands on /Admin/Users
            // and shows the success message.
            Assert.Contains("Password changed successfully.", await admin.Post("Admin/Users/ChangePassword", "UserId", id, "NewPassword", "Chosen12", "ReturnUrl", "http://example.com/"));
            Assert.Equal("/Admin/Users", admin.Url);
            // The stored password differs from the plain text, yet GetPassword turns the stored
            // value back into "Chosen12".
            string stored = site.Sql("SELECT Password FROM Users WHERE UserId = " + id);
            Assert.NotEqual("Chosen12", stored);
            Assert.Equal("{\"IsSuccess\":true,\"Result\":\"Chosen12\"}", await admin.Post("Admin/Users/GetPassword", "Password", stored));
            Assert.Equal("/Admin/PageDetails/Index/46", (await site.SignIn("sam@test.local", "Chosen12")).Url);
        }

        [Fact]
        public async Task StatusSwitchesSignInAndDeleteRemovesTheUser()
        {
            string password = await site.CreateUser("Tom", "tom@test.local");
            var admin = await site.SignInAdmin();
            string id = Id("tom@test.local");
            // UserStatus toggles, so the first call deactivates the user.
            Assert.Contains("status Updated successfully", await admin.Post("Admin/Users/UserStatus", "UserId", id));
            // A fresh client posting the logon form gets the deactivation message instead of a
            // redirect.
            Assert.Contains("Your status has been deactivated", await new Client().Post("Admin/Account/LogOn", "Email", "tom@test.local", "Password", password));
            // The second call reactivates the user, so sign-in works again.
            await admin.Post("Admin/Users/UserStatus", "UserId", id);
            Assert.Equal("/Admin/PageDetails/Index/46", (await site.SignIn("tom@test.local", password)).Url);
            Assert.Contains("Record Deleted successfully", await admin.Post("Admin/Users/UserDelete", "UserId", id));
            // Deleting an id that is already gone reports failure.
            Assert.Contains("Failed Deleting the Record", await admin.Post("Admin/Users/UserDelete", "UserId", id));
            Assert.Contains("<span class=\"total\">0</span>", await admin.Get("Admin/Users/UserList?Search=tom%40test"));
        }

        [Fact]
        public async Task RoleAccessMarksAndSavesTheUsersRoles()
        {
            string password = await site.CreateUser("Rita", "rita@test.local");
            var admin = await site.SignInAdmin();
            string id = Id("rita@test.local");
            // The access page shows the user's roles as checked boxes, and a new user has 32.
            Assert.Contains("value=\"32\" checked=\"checked\"", await admin.Get("Admin/Users/UserAccess?UserId=" + id));
            await admin.Post("Admin/Users/UpdateUserAccess", "UserId", id, "RoleIds", "2");
            Assert.Contains("value=\"2\" checked=\"checked\"", await admin.Get("Admin/Users/UserAccess?UserId=" + id));
            var rita = await site.SignIn("rita@test.local", password);
            // With role 2 saved, Rita can open the users page.
            Assert.Contains("<h1>Users</h1>", await rita.Get("Admin/Users"));

            // A role inserted straight into the table has no access to the users page.
            site.Sql("INSERT INTO Roles (RoleId, RoleName) VALUES (90, 'Staff')");
            await admin.Post("Admin/Users/UpdateUserAccess", "UserId", id, "RoleIds", "90");
            // Rita signs in again after the change so that the new role set applies.
            rita = await site.SignIn("rita@test.local", password);
            // The page now answers Unauthorized, so posting 90 replaced role 2 rather than adding
            // to it.
            Assert.Contains("<h1>Unauthorized</h1>", await rita.Get("Admin/Users"));
        }

        [Fact]
        public async Task ChecksAnswerForTakenAndFreeValues()
        {
            var admin = await site.SignInAdmin();
            // A free address is available to both email checks. The admin's own address and the
            // user name Super are taken.
            Assert.Contains("\"available\":true", await admin.Post("Admin/Users/CheckEmailAvailability", "Email", "free@test.local"));
            Assert.Contains("\"available\":false", await admin.Post("Admin/Users/CheckProfileEmailAvailability", "Email", Site.Admin));
            Assert.Contains("\"available\":true", await admin.Post("Admin/Users/CheckProfileEmailAvailability", "Email", "free@test.local"));
            Assert.Contains("\"available\":false", await admin.Post("Admin/Users/CheckUserNameAvailability", "UserName", "Super"));
            Assert.Contains("\"available\":true", await admin.Post("Admin/Users/CheckUserNameAvailability", "UserName", "Nobody"));
        }

        [Fact]
        public async Task UsersMenuLinksTheUsersPages()
        {
            // The uid goes into every link. Only the link for the "view" tab gets class current,
            // and the others get an empty class.
            string page = await (await site.SignInAdmin()).Get("Admin/Users/UsersMenu?uid=abc&tab=view");
            Assert.Contains("href=\"/Admin/Users/EditUsers?uid=abc\" class=\"\"", page);
            Assert.Contains("href=\"/Admin/Users/ViewUsers?uid=abc\" class=\"current\"", page);
        }
    }
}
