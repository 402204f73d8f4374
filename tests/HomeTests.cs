using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace LanleRia.Tests
{
    [Collection("Site")]
    public class HomeTests
    {
        readonly Site site;

        public HomeTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public async Task HomePageShowsTheMenusPagesAndAppInfoFromTheDatabase()
        {
            site.Sql("INSERT INTO MenuItems (MenuGroup, Title, Url) VALUES ('Menu3', 'About us', '/about'), ('QuickLinks', 'Jobs', '/User/Carriers');"
                + "INSERT INTO PageDetails (PageName, PageTitle, Description) VALUES ('RealApplications', 'Real applications', '<p>Shipped work</p>')");
            string page = await new Client().Get("User/Home/Index");
            Assert.Contains("<a href=\"/about\">About us</a>", page);
            Assert.Contains("<a href=\"/User/Carriers\">Jobs</a>", page);
            Assert.Contains("<h2>Real applications</h2>", page);
            Assert.Contains("<p>Shipped work</p>", page);
            Assert.Contains("<h1>LanleRia</h1>", page);
        }

        [Fact]
        public async Task ContactFormStoresTheEnquiryMailsTheVisitorAndNeedsTheToken()
        {
            var visitor = new Client();
            string form = await visitor.Get("User/Home/ContactUsNew");
            Assert.Contains("name=\"Honeypot\"", form);
            string token = Regex.Match(form, "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            string code = Regex.Match(form, "name=\"ValidationCode\" value=\"(\\w+)\"").Groups[1].Value;
            string page = await visitor.Post("User/Home/ContactUs", "__RequestVerificationToken", token, "ValidationCode", code, "Honeypot", "",
                "Name", "nora & ned", "Email", "nora@test.local", "Phone", "555", "Message", "Please call");
            Assert.Equal("/User/Home/Thankyou", visitor.Url);
            Assert.Contains("Sent your enquiry successfully", page);
            Assert.Contains("<p>Dear Nora &amp; ned,</p>", site.Mails("nora@test.local").Single());
            Assert.Contains("<td>nora@test.local</td>", await (await site.SignInAdmin()).Get("Admin/Enquiry?search=nora"));

            await new Client().Post("User/Home/ContactUs", "Name", "Otto", "Email", "otto@test.local");
            form = await visitor.Get("User/Home/ContactUsNew");
            token = Regex.Match(form, "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            Assert.Contains("Security validation failed.", await visitor.Post("User/Home/ContactUs", "__RequestVerificationToken", token, "ValidationCode", code, "Name", "Otto"));
            Assert.Equal("0", site.Sql("SELECT COUNT(*) FROM Enquiries WHERE Name = 'Otto'"));
        }

        [Fact]
        public async Task ThankYouPageShowsTheMessage()
        {
            Assert.Contains("<h1>Thank you</h1>", await new Client().Get("User/Home/Thankyou"));
        }
    }
}
