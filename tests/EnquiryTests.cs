using ClosedXML.Excel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LanleRia.Tests
{
    [Collection("Site")]
    public class EnquiryTests
    {
        readonly Site site;

        public EnquiryTests(Site site)
        {
            this.site = site;
        }

        /// <summary>Stores an enquiry; returns its id.</summary>
        string Add(string name, long eventId, string date)
        {
            return site.Sql("INSERT INTO Enquiries (EventId, Name, Email, Message, IsActive, InsertedTime) VALUES (" + eventId + ", '" + name
                + "', '" + name + "@test.local', 'About " + name + "', 1, '" + date + " 10:00:00'); SELECT last_insert_rowid();");
        }

        [Fact]
        public async Task ListFiltersByEventDatesAndDecodedSearch()
        {
            Add("Quinn", 7, "2025-03-01");
            Add("Quincy", 7, "2025-03-09");
            Add("Quill", 8, "2025-03-05");
            var admin = await site.SignInAdmin();
            string page = await admin.Get("Admin/Enquiry?EventId=7&FromDate=2025-03-02&ToDate=2025-03-31&search=Quin%2563");
            Assert.Contains("<td>Quincy</td>", page);
            Assert.Contains("<span class=\"total\">1</span>", page);
            page = await admin.Get("Admin/Enquiry/EnquiriesList?search=Qui&SortColumn=Name&SortOrder=ASC&PageItems=2&PageNo=2");
            Assert.Contains("<td>Quinn</td>", page);
            Assert.Contains("<span class=\"total\">3</span>", page);
        }

        [Fact]
        public async Task ViewShowsTheEnquiryOrGoesBackToTheList()
        {
            string id = Add("Vera", 0, "2025-04-01");
            var admin = await site.SignInAdmin();
            Assert.Contains("<h1>Enquiry from Vera</h1>", await admin.Get("Admin/Enquiry/ViewEnquiry?EnquiryId=" + id));
            Assert.Contains("Sorry, failed processing your request.", await admin.Get("Admin/Enquiry/ViewEnquiry?EnquiryId=99999"));
            Assert.Equal("/Admin/Enquiry/Index/0", admin.Url);
        }

        [Fact]
        public async Task StatusSwitchesActiveAndUpdateStatusStoresTheText()
        {
            string id = Add("Sid", 0, "2025-04-01");
            var admin = await site.SignInAdmin();
            Assert.Contains("Updated Status Successfully", await admin.Post("Admin/Enquiry/EnquiryStatus", "EnquiryId", id));
            Assert.Contains("Updated Status  Successfully", await admin.Post("Admin/Enquiry/UpdateStatus", "EnquiryId", id, "Status", "Answered"));
            Assert.Contains("status: Answered, active: False", await admin.Get("Admin/Enquiry/ViewEnquiry?EnquiryId=" + id));
        }

        [Fact]
        public async Task DeleteRemovesTheEnquiry()
        {
            string id = Add("Dee", 0, "2025-04-01");
            var admin = await site.SignInAdmin();
            Assert.Contains("Record Deleted successfully", await admin.Post("Admin/Enquiry/DeleteEnquiry", "EnquiryId", id));
            Assert.Contains("Failed Deleting the Record", await admin.Post("Admin/Enquiry/DeleteEnquiry", "EnquiryId", id));
        }

        [Fact]
        public async Task ExportDownloadsTheFilteredRowsAsAWorkbook()
        {
            Add("Xena", 9, "2025-05-01");
            Add("Xavier", 9, "2025-05-02");
            var admin = await site.SignInAdmin();
            byte[] file = await admin.Bytes("Admin/Enquiry/EnquiriesExporttoExcel?EventId=9&SortColumn=Name&SortOrder=ASC");
            using (var workbook = new XLWorkbook(new MemoryStream(file)))
            {
                var rows = workbook.Worksheet("Enquiries-Export").RowsUsed().Select(r => r.Cell(2).GetString()).ToList();
                Assert.Equal(new[] { "Name", "Xavier", "Xena" }, rows);
            }
        }
    }
}
