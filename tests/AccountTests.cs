using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace LanleRia.Tests
{
    [Collection("Site")]
    public class AccountTests
    {
        readonly Site site;

        public AccountTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public async Task SignInRefusesAWrongPasswordAndADeactivatedAccount()
        {
            Assert.Contains("Email or password is incorrect.", await new Client().Post("Admin/Account/LogOn", "Email", Site.Admin, "Password", "wrong"));
            string password = await site.CreateUser("Dora", "dora@test.local");
            string userId = site.Sql("SELECT UserId FROM Users WHERE Email = 'dora@test.local'");
            await (await site.SignInAdmin()).Post("Admin/Users/UserStatus", "UserId", userId);
            Assert.Contains("Your status has been deactivated", await new Client().Post("Admin/Account/LogOn", "Email", "dora@test.local", "Password", password));
            Assert.Contains("Session Expired.", await new Client().Get("Admin/Account/LogOn?str=session"));
        }

        [Fact]
        public async Task AStudentLandsOnPage46AndIsUnauthorizedOnAdminPages()
        {
            site.Sql("INSERT INTO PageDetails (PageId, PageName, PageTitle, Description) VALUES (46, 'Students', 'Welcome students', '<p>Hello</p>')");
            var student = await site.SignIn("stan@test.local", await site.CreateUser("Stan", "stan@test.local"));
            Assert.Equal("/Admin/PageDetails/Index/46", student.Url);
            Assert.Contains("<h1>Welcome students</h1>", await student.Get("Admin/PageDetails/Index/46"));
            Assert.Contains("<h1>Unauthorized</h1>", await student.Get("Admin/Skills"));
            Assert.Contains("Page not found.", await student.Get("Admin/PageDetails/Index/999"));
        }

        [Fact]
        public async Task SignOutSendsAdminPagesBackToSignIn()
        {
            var admin = await site.SignInAdmin();
            await admin.Get("Admin/Account/LogOff");
            await admin.Get("Admin/Users");
            Assert.StartsWith("/Admin/Account/LogOn", admin.Url);

            var unknownTicket = new Client();
            unknownTicket.Cookies.Add(new Cookie("UserCookie", "AAAA", "/", "127.0.0.1"));
            await unknownTicket.Get("Admin/Account/Profile");
            Assert.StartsWith("/Admin/Account/LogOn", unknownTicket.Url);
        }

        [Fact]
        public async Task ProfileSavesDetailsAndChecksTheOldPassword()
        {
            string password = await site.CreateUser("Paula", "paula@test.local");
            string userId = site.Sql("SELECT UserId FROM Users WHERE Email = 'paula@test.local'");
            site.Sql("UPDATE UserRoles SET RoleId = 3 WHERE UserId = " + userId);
            var paula = await site.SignIn("paula@test.local", password);
            Assert.Contains("Paula Tester, paula@test.local (StaffAdmin)", await paula.Get("Admin/Account/Profile"));
            string page = await paula.Post("Admin/Users/UpdateUser", "Type", "Profile", "UserId", userId, "FirstName", "Pauline", "LastName", "Tester", "Email", "paula@test.local");
            Assert.Contains("Updated details successfully.", page);
            Assert.Contains("Pauline Tester", page);
            Assert.Contains("The current password is incorrect", await paula.Post("Admin/Account/ChangePassword", "UserId", userId, "OldPassword", "wrong", "NewPassword", "NewSecret1"));
            Assert.Contains("Password changed successfully.", await paula.Post("Admin/Account/ChangePassword", "UserId", userId, "OldPassword", password, "NewPassword", "NewSecret1"));
            Assert.Contains("Pauline Tester", await (await site.SignIn("paula@test.local", "NewSecret1")).Get("Admin/Account/Profile"));

            var noSession = new Client();
            noSession.Cookies.Add(new Uri(Site.Base), paula.Cookies.GetCookies(new Uri(Site.Base))["UserCookie"]);
            Assert.Contains("Session Expired.", await noSession.Post("Admin/Account/ChangePassword", "UserId", userId, "OldPassword", "NewSecret1", "NewPassword", "x"));
        }

        [Fact]
        public async Task ForgotPasswordRefusesAnUnknownEmailAndUnlocksAStudent()
        {
            Assert.Contains("Email is not valid.", await new Client().Post("Admin/Account/ForgotPassword", "Email", "nobody@test.local"));
            await site.CreateUser("Fred", "fred@test.local");
            Assert.Equal("1", site.Sql("SELECT IsLockedOut FROM Users WHERE Email = 'fred@test.local'"));
            Assert.Contains("Password details sent", await new Client().Post("Admin/Account/ForgotPassword", "Email", "fred@test.local"));
            Assert.Equal("0", site.Sql("SELECT IsLockedOut FROM Users WHERE Email = 'fred@test.local'"));
            Assert.Equal("/Admin/PageDetails/Index/46", (await site.SignIn("fred@test.local", site.LastPassword("fred@test.local"))).Url);
        }

        [Fact]
        public async Task ActivationLinkActivatesOnceAndAWrongOneOffersReactivation()
        {
            await site.CreateUser("Al&ma", "alma@test.local");
            var visitor = new Client();
            Assert.Contains("UserValidate?name=Al%26ma&id=reactivate", await visitor.Get("Admin/Account/UserValidate?name=Al%26ma&id=" + Guid.NewGuid()));
            Assert.Contains("Activation details sent to mail.", await visitor.Get("Admin/Account/UserValidate?name=Al%26ma&id=reactivate"));
            string link = Regex.Match(site.Mails("alma@test.local").Last(), @"UserValidate\?name=Al%26ma&id=[-0-9a-f]+").Value;
            Assert.Contains("Hi Al&amp;ma, <br/> Your account is activated successfully.", await visitor.Get("Admin/Account/" + link));
            Assert.Equal("/Admin/PageDetails/Index/46", (await site.SignIn("alma@test.local", site.LastPassword("alma@test.local"))).Url);
            Assert.Contains("User is already activated.", await visitor.Get("Admin/Account/" + link));
            Assert.Contains("Your account has been removed.", await visitor.Get("Admin/Account/UserValidate?name=Nobody&id=x"));
        }

        [Fact]
        public async Task CaptchaImageShowsTheStringKeptInTheSession()
        {
            var visitor = new Client();
            byte[] png = await visitor.Bytes("Admin/Account/ShowCaptchaImage");
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png.Take(4).ToArray());
            Assert.Matches("\"captchastring\":\"\\w{6}\"", await visitor.Post("Admin/Account/GetCaptcha"));
        }

        [Fact]
        public async Task SmallCallsAnswer()
        {
            var admin = await site.SignInAdmin();
            Assert.Contains("\"IsAvailable\":true", await admin.Post("Admin/Account/CheckProfileEmailAvailability", "UserId", "1", "Email", Site.Admin));
            Assert.Contains("\"IsAvailable\":false", await admin.Post("Admin/Account/CheckProfileEmailAvailability", "UserId", "99", "Email", Site.Admin));
            string stored = site.Sql("SELECT Password FROM Users WHERE UserId = 1");
            Assert.DoesNotContain(site.AdminPassword, await new Client().Post("Admin/Account/GerPassword", "Password", stored));
            Assert.Contains("\"pwd\":\"" + site.AdminPassword + "\"", await admin.Post("Admin/Account/GerPassword", "Password", stored));
            Assert.Equal("{\"success\":true}", await admin.Get("Admin/Account/KeepSessionAlive"));
        }
    }
}
