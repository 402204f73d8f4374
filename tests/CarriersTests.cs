using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace LanleRia.Tests
{
    [Collection("Site")]
    public class CarriersTests
    {
        readonly Site site;

        public CarriersTests(Site site)
        {
            this.site = site;
        }

        string AddCarrier(string jobTitle)
        {
            return site.Sql("INSERT INTO Carriers (JobTitle, Description) VALUES ('" + jobTitle + "', '<p>About " + jobTitle + "</p>'); SELECT last_insert_rowid();");
        }

        /// <summary>Opens the application form and posts it with its validation code (or the one given), and a resume when one is given.</summary>
        static async Task<string> Apply(Client visitor, string carrierId, string firstName, string email, string resume, string resumeName = "cv.pdf", string code = null)
        {
            code = code ?? Regex.Match(await visitor.Get("User/Carriers/AddCarrierRegistrations/" + carrierId), "name=\"ValidationCode\" value=\"(\\w+)\"").Groups[1].Value;
            var form = new MultipartFormDataContent();
            string[] fields = { "CarrierId", carrierId, "FirstName", firstName, "LastName", "Applicant", "Email", email, "Phone", "555",
                "linkedURL", "https://linked.test/" + firstName, "WebsiteURL", "https://web.test", "ValidationCode", code };
            for (int i = 0; i < fields.Length; i += 2) form.Add(new StringContent(fields[i + 1]), fields[i]);
            if (resume != null) form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(resume)), "file1", resumeName);
            return await visitor.Send(new HttpRequestMessage(HttpMethod.Post, "User/Carriers/AddCarrierRegistrations") { Content = form });
        }

        [Fact]
        public async Task CareersListShowsTheCarriersTheirApplicantsAndTheSkills()
        {
            string id = AddCarrier("Tester of lists");
            site.Sql("INSERT INTO Skills (SkillName, IsActive) VALUES ('Patience', 1)");
            await Apply(new Client(), id, "Lisa", "lisa@test.local", null);
            string page = await new Client().Get("User/Carriers");
            Assert.Matches("Tester of lists</a>\\s+\\(1 applicants\\)", page);
            Assert.Contains("<li>Patience</li>", page);
        }

        [Fact]
        public async Task DetailsShowTheCarrierAndItsApplicantCount()
        {
            string page = await new Client().Get("User/Carriers/CarriersDetails/" + AddCarrier("Designer"));
            Assert.Contains("<h1>Designer</h1>", page);
            Assert.Contains("<span class=\"applicants\">0</span>", page);
        }

        [Fact]
        public async Task ApplyStoresTheRegistrationSavesTheResumeAndMailsBothTemplates()
        {
            string id = AddCarrier("Analyst");
            var visitor = new Client();
            Assert.Contains("name=\"CarrierId\" value=\"" + id + "\"", await visitor.Get("User/Carriers/AddCarrierRegistrations/" + id));
            await Apply(visitor, id, "Ivy", "ivy@test.local", "resume of Ivy");
            Assert.Equal("/User/Carriers/ThankYou", visitor.Url);
            string resume = site.Sql("SELECT ResumeURL FROM CarrierRegistrations WHERE Email = 'ivy@test.local'");
            Assert.StartsWith("ivy-", resume);
            Assert.Equal("resume of Ivy", File.ReadAllText(site.File("App_Data", "Uploads", "CarrierRegistrations", resume)));
            Assert.Contains("<p>Dear Ivy Applicant,</p>", site.Mails("ivy@test.local").Single());
            Assert.Contains("<p>Ivy applied for Analyst.</p>", site.Mails(Site.Admin).Last());
            Assert.Contains("<span class=\"applicants\">1</span>", await visitor.Get("User/Carriers/CarriersDetails/" + id));

            await Apply(visitor, id, "Noah", "noah@test.local", null);
            Assert.Equal("|1", site.Sql("SELECT ResumeURL, COUNT(*) FROM CarrierRegistrations WHERE Email = 'noah@test.local'"));
        }

        [Fact]
        public async Task ApplyRefusesAStaleValidationCodeAndAResumeThatIsNoDocument()
        {
            string id = AddCarrier("Tester of forms");
            Assert.Contains("Security validation failed.", await Apply(new Client(), id, "Una", "una@test.local", null, code: "0123456789abcdef"));
            Assert.Contains("Please attach the resume as a PDF", await Apply(new Client(), id, "Una", "una@test.local", "resume", "cv.exe"));
            Assert.Equal("0", site.Sql("SELECT COUNT(*) FROM CarrierRegistrations WHERE Email = 'una@test.local'"));
        }

        [Fact]
        public async Task ThankYouPageShows()
        {
            Assert.Contains("<h1>Thank you</h1>", await new Client().Get("User/Carriers/ThankYou"));
        }
    }
}
