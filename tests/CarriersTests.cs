using System.IO;
using System.Net.Http;
using System.Text;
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

        /// <summary>Posts the application form, with a resume when one is given.</summary>
        static Task<string> Apply(Client visitor, string carrierId, string firstName, string email, string resume)
        {
            var form = new MultipartFormDataContent();
            string[] fields = { "CarrierId", carrierId, "FirstName", firstName, "LastName", "Applicant", "Email", email, "Phone", "555",
                "linkedURL", "https://linked.test/" + firstName, "WebsiteURL", "https://web.test", "ValidationCode", "x" };
            for (int i = 0; i < fields.Length; i += 2) form.Add(new StringContent(fields[i + 1]), fields[i]);
            if (resume != null) form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(resume)), "file1", "cv.pdf");
            return visitor.Send(new HttpRequestMessage(HttpMethod.Post, "User/Carriers/AddCarrierRegistrations") { Content = form });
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
            var mails = site.Mails("ivy@test.local");
            Assert.Contains("<p>Dear Ivy Applicant,</p>", mails[0]);
            Assert.Contains("<p>Ivy applied for Analyst.</p>", mails[1]);
            Assert.Contains("<span class=\"applicants\">1</span>", await visitor.Get("User/Carriers/CarriersDetails/" + id));

            await Apply(visitor, id, "Noah", "noah@test.local", null);
            Assert.Equal("|1", site.Sql("SELECT ResumeURL, COUNT(*) FROM CarrierRegistrations WHERE Email = 'noah@test.local'"));
        }

        [Fact]
        public async Task ThankYouPageShows()
        {
            Assert.Contains("<h1>Thank you</h1>", await new Client().Get("User/Carriers/ThankYou"));
        }
    }
}
