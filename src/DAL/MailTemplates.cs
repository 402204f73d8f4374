/*
 * Keeps the mail templates. It looks one up by id or by name, lists them searched and paged,
 * inserts or updates by id, deletes one and toggles its active flag, with each call going through
 * Db on its own connection.
 */
using System;
using System.Collections.Generic;

namespace LanleRia.DAL
{
    public class MailTemplates
    {
        /// <summary>By id when MailTemplateId is not 0, else by name.</summary>
        public Entities.MailTemplates GetMailTemplateById(string TemplateName, long MailTemplateId, out int result)
        {
            // ("Welcome", 0) finds the template named Welcome, while (any name, 7) finds only id
            // 7; if several rows share a name, the first row returned is used.
            return Db.One<Entities.MailTemplates>(@"SELECT * FROM MailTemplates WHERE (@MailTemplateId <> 0 AND MailTemplateId = @MailTemplateId)
                OR (@MailTemplateId = 0 AND TemplateName = @TemplateName)", out result, new { TemplateName, MailTemplateId });
        }

        public List<Entities.MailTemplates> GetMailTemplatesListByVariable(string Search, string OrderBy, int PageNo, int Items, out int TotalRecord)
        {
            // An out parameter must be assigned before it can be passed by ref to Db.Page.
            TotalRecord = 0;
            // Search "" matches every template, and ifnull stops a NULL Subject from hiding the
            // row.
            return Db.Page<Entities.MailTemplates>("MailTemplates WHERE ifnull(TemplateName, '') || ' ' || ifnull(Subject, '') LIKE '%' || @Search || '%'",
                OrderBy, PageNo, Items, ref TotalRecord, new { Search });
        }

        /// <summary>1 when inserted, 2 when the given MailTemplateId was updated.</summary>
        public long InsertMailTemplates(Entities.MailTemplates objMailTemplate)
        {
            // New rows start active, and both branches stamp UpdatedTime with UTC now. The insert
            // returns 1 when written; the update returns 2, or 0 when no row has that id.
            if (objMailTemplate.MailTemplateId == 0)
            {
                return Db.Execute(@"INSERT INTO MailTemplates (TemplateName, Subject, Description, IsActive, UpdatedBy, UpdatedTime)
                    VALUES (@TemplateName, @Subject, @Description, 1, @UpdatedBy, @Now)", objMailTemplate, new { Now = DateTime.UtcNow });
            }
            return Db.Execute(@"UPDATE MailTemplates SET TemplateName = @TemplateName, Subject = @Subject, Description = @Description,
                UpdatedBy = @UpdatedBy, UpdatedTime = @Now WHERE MailTemplateId = @MailTemplateId", objMailTemplate, new { Now = DateTime.UtcNow }) * 2;
        }

        public long DeleteMailTemplate(long MailTemplateId)
        {
            return Db.Execute("DELETE FROM MailTemplates WHERE MailTemplateId = @MailTemplateId", new { MailTemplateId });
        }

        /// <summary>Switches IsActive.</summary>
        public long UpdateMailTemplate(long MailTemplateId)
        {
            // Flips 1 to 0 and 0 to 1, as long as IsActive holds only those values.
            return Db.Execute("UPDATE MailTemplates SET IsActive = 1 - IsActive WHERE MailTemplateId = @MailTemplateId", new { MailTemplateId });
        }
    }
}
