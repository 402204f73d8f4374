/*
 * Checks the first-run path: the home page loads, the super admin's password is reset and used to
 * sign in, and the email check then reports the admin's own address as taken.
 */
using System.Threading.Tasks;
using Xunit;

namespace LanleRia.Tests
{
    [Collection("Site")]
    public class StartTests
    {
        readonly Site site;

        public StartTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public async Task MailedPasswordSignsTheSuperAdminInToTheUsersFilter()
        {
            // The home page needs no sign-in, so a fresh Client is enough.
            Assert.Contains("<h1>LanleRia</h1>", await new Client().Get(""));
            var client = await site.SignIn(Site.Admin, await site.ResetAdminPassword());
            // Comparing the exact JSON also fixes the field order and the empty Result.
            Assert.Equal("{\"IsSuccess\":true,\"available\":false,\"Result\":\"\"}", await client.Post("Admin/Users/CheckEmailAvailability", "Email", Site.Admin));
        }
    }
}
