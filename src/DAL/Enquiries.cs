/*
 * Stores contact enquiries and serves the admin list, the export and edits. ListFilter is shared
 * by the paged list and the export, so both apply the same criteria. Writes return codes of 1, 2
 * or 0 that callers test.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace LanleRia.DAL
{
    public class Enquiries
    {
        /// <summary>
        /// An EventId of 0, an empty date or an empty Search turns its test off; Search '' makes
        /// the pattern '%%', which matches every row. date() compares whole days, so ToDate
        /// includes its own day. ifnull stops one NULL field from making the joined text NULL,
        /// which would fail LIKE.
        /// </summary>
        const string ListFilter = @"Enquiries WHERE (@EventId = 0 OR EventId = @EventId)
            AND (@FromDate = '' OR date(InsertedTime) >= date(@FromDate)) AND (@ToDate = '' OR date(InsertedTime) <= date(@ToDate))
            AND (ifnull(Name, '') || ' ' || ifnull(Email, '') || ' ' || ifnull(Phone, '') || ' ' || ifnull(Message, '') LIKE '%' || @Search || '%')";

        public List<Entities.Enquiries> GetEnquiriesListByVariable(long EventId, string FromDate, string ToDate, string Search, string SortColumn, int PageNo, int PageItems, ref int TotalCount)
        {
            // TotalCount is set to every matching row, not to the page size.
            return Db.Page<Entities.Enquiries>(ListFilter, SortColumn, PageNo, PageItems, ref TotalCount, new { EventId, FromDate, ToDate, Search });
        }

        /// <summary>The rows of the list with the same filters, unpaged, for the Excel export.</summary>
        public DataTable ExportToEnquiries(long EventId, string FromDate, string ToDate, string Search, string SortColumn)
        {
            // This uses the same filter as the list but has no paging and a fixed column set,
            // which keeps the export's columns stable.
            return Db.Table("SELECT EnquiryId, Name, Email, Phone, Message, Status, InsertedTime FROM " + ListFilter + (SortColumn != "" ? " ORDER BY " + SortColumn : ""),
                new { EventId, FromDate, ToDate, Search });
        }

        /// <summary>null when there is no such enquiry.</summary>
        public Entities.Enquiries GetEnquirysById(long EnquiryId, ref int result)
        {
            var objEnquiry = Db.One<Entities.Enquiries>("SELECT * FROM Enquiries WHERE EnquiryId = @EnquiryId", out result, new { EnquiryId });
            // Unlike the other lookups, this turns a miss into null, so callers must check for
            // null.
            return result == 1 ? objEnquiry : null;
        }

        /// <summary>1 when inserted, 2 when the given EnquiryId was updated.</summary>
        public long InsertEnquiries(Entities.Enquiries objEnquiry, ref long EnquiryId)
        {
            if (objEnquiry.EnquiryId == 0)
            {
                // New rows start active and are stamped with UTC now; EnquiryId receives the new
                // row id.
                EnquiryId = Db.Insert(@"INSERT INTO Enquiries (EventId, Name, Email, Phone, Message, IsActive, InsertedTime)
                    VALUES (@EventId, @Name, @Email, @Phone, @Message, 1, @Now)", objEnquiry, new { Now = DateTime.UtcNow });
                return 1;
            }
            EnquiryId = objEnquiry.EnquiryId;
            // Execute returns 1 or 0, so doubling gives 2 on an update and 0 when no row has that
            // EnquiryId. EventId, IsActive and Status are left unchanged.
            return Db.Execute("UPDATE Enquiries SET Name = @Name, Email = @Email, Phone = @Phone, Message = @Message WHERE EnquiryId = @EnquiryId", objEnquiry) * 2;
        }

        public long DeleteEnquiry(long EnquiryId)
        {
            return Db.Execute("DELETE FROM Enquiries WHERE EnquiryId = @EnquiryId", new { EnquiryId });
        }

        /// <summary>Switches IsActive.</summary>
        public long UpdateEnquiriesStatus(long EnquiryId)
        {
            // 1 - IsActive turns 1 into 0 and 0 into 1; this holds only while the column stays 0
            // or 1.
            return Db.Execute("UPDATE Enquiries SET IsActive = 1 - IsActive WHERE EnquiryId = @EnquiryId", new { EnquiryId });
        }

        public long UpdateStatus(long EnquiryId, string Status)
        {
            // Status is a free-text field, separate from the IsActive flag.
            return Db.Execute("UPDATE Enquiries SET Status = @Status WHERE EnquiryId = @EnquiryId", new { EnquiryId, Status });
        }
    }
}
