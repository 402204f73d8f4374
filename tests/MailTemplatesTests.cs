using System.Threading.Tasks;
using Xunit;

namespace LanleRia.Tests
{
    [Collection("Site")]
    public class MailTemplatesTests
    {
        readonly Site site;

        public MailTemplatesTests(Site site)
        {
            this.site = site;
        }

        /// <summary>Adds a template through the form; returns its id.</summary>
        async Task<string> Add(Client admin, string name)
        {
            Assert.Contains("Inserted Record Sucessfully", await admin.Post("Admin/MailTemplates/AddMailTemplate", "TemplateName", name, "Subject", name + " subject", "Description", "<p>" + name + "</p>"));
            return site.Sql("SELECT MailTemplateId FROM MailTemplates WHERE TemplateName = '" + name + "'");
        }

        [Fact]
        public async Task ListSearchesFallsBackFromABadSortAndLetsAnEmployerIn()
        {
            var admin = await site.SignInAdmin();
            await Add(admin, "Gamma list");
            await Add(admin, "Gamma later");
            string page = await admin.Get("Admin/MailTemplates?Search=Gamma&SortColumn=TemplateName&SortOrder=ASC&Items=1");
            Assert.Contains("<td>Gamma later</td>", page);
            Assert.Contains("<span class=\"total\">2</span>", page);
            Assert.Contains("<td>Gamma later</td>", await admin.Get("Admin/MailTemplates/MailTemplatesList?Search=Gamma&SortColumn=1;DROP&Items=1"));

            string password = await site.CreateUser("Emil", "emil@test.local");
            site.Sql("UPDATE UserRoles SET RoleId = 4 WHERE UserId = (SELECT UserId FROM Users WHERE Email = 'emil@test.local')");
            Assert.Contains("<td>Gamma list</td>", await (await site.SignIn("emil@test.local", password)).Get("Admin/MailTemplates?Search=Gamma"));
        }

        [Fact]
        public async Task AddStoresTheTemplateWithTheSignedInUser()
        {
            var admin = await site.SignInAdmin();
            string id = await Add(admin, "Welcome");
            Assert.Equal("Welcome subject|<p>Welcome</p>|1|" + Site.Admin, site.Sql("SELECT Subject, Description, IsActive, UpdatedBy FROM MailTemplates WHERE MailTemplateId = " + id));
        }

        [Fact]
        public async Task AnEditedTemplateIsUsedByTheNextMail()
        {
            var admin = await site.SignInAdmin();
            Assert.Contains("value=\"Forgot Password\"", await admin.Get("Admin/MailTemplates/EditMailTemplate?MailTemplateId=5"));
            Assert.Contains("Updated Record Sucessfully", await admin.Post("Admin/MailTemplates/AddMailTemplate", "MailTemplateId", "5", "TemplateName", "Forgot Password",
                "Subject", "Edited subject", "Description", "<p>Edited for [UserName]. Password: [Password]</p>"));
            await site.CreateUser("Ed", "ed@test.local");
            await new Client().Post("Admin/Account/ForgotPassword", "Email", "ed@test.local");
            string mail = site.Mails("ed@test.local")[1];
            Assert.Contains("Subject: Edited subject", mail);
            Assert.Contains("<p>Edited for Ed Tester. Password: ", mail);
            Assert.Contains("Failed Transaction", await admin.Get("Admin/MailTemplates/EditMailTemplate?MailTemplateId=99999"));
            Assert.Equal("/Admin/MailTemplates", admin.Url);
        }

        [Fact]
        public async Task ViewShowsTheTemplate()
        {
            string page = await (await site.SignInAdmin()).Get("Admin/MailTemplates/ViewMailTemplate?MailTemplateId=3");
            Assert.Contains("<h1>New User</h1>", page);
            Assert.Contains("Password: [Password]", page);
        }

        [Fact]
        public async Task DeleteRemovesTheTemplate()
        {
            var admin = await site.SignInAdmin();
            string id = await Add(admin, "Obsolete");
            Assert.Contains("Record Deleted successfully", await admin.Post("Admin/MailTemplates/DeleteMailTemplate", "MailTemplateId", id));
            Assert.Contains("Record Deleting Failed", await admin.Post("Admin/MailTemplates/DeleteMailTemplate", "MailTemplateId", id));
        }

        [Fact]
        public async Task StatusSwitchesAndTellsTheNewState()
        {
            var admin = await site.SignInAdmin();
            string id = await Add(admin, "Seasonal");
            Assert.Contains("Disable Status Successfully", await admin.Post("Admin/MailTemplates/MailTemplatestatus", "MailTemplateId", id));
            Assert.Contains("Enable Status Successfully", await admin.Post("Admin/MailTemplates/MailTemplatestatus", "MailTemplateId", id));
        }
    }
}
