/*
 * Maintains the skills table. It provides a searched, paged admin list, the active list in display
 * order, lookup by id, an insert-or-update by SkillId, an active toggle, deletion and a
 * single-skill reorder.
 */
using System.Collections.Generic;

namespace LanleRia.DAL
{
    public class Skills
    {
        public List<Entities.Skills> GetSkillsListByVariable(string Search, string SortColumn, int PageNo, int Items, ref int TotalRecord)
        {
            // Only SkillName is searched, and Search "" matches every skill; TotalRecord counts
            // the matches before paging.
            return Db.Page<Entities.Skills>("Skills WHERE ifnull(SkillName, '') LIKE '%' || @Search || '%'", SortColumn, PageNo, Items, ref TotalRecord, new { Search });
        }

        /// <summary>The active skills in display order.</summary>
        public List<Entities.Skills> GetSkillsList(ref int TotalRecord)
        {
            // Inactive skills are left out; SkillName breaks ties between equal OrderNo values.
            return Db.List<Entities.Skills>("SELECT * FROM Skills WHERE IsActive = 1 ORDER BY OrderNo, SkillName", ref TotalRecord);
        }

        public Entities.Skills GetSkillsListById(long SkillId, ref int result)
        {
            return Db.One<Entities.Skills>("SELECT * FROM Skills WHERE SkillId = @SkillId", out result, new { SkillId });
        }

        /// <summary>1 when inserted, 2 when the given SkillId was updated.</summary>
        public long InsertSkills(Entities.Skills objSkills)
        {
            // IsActive and the dates come from the caller rather than being set here, and an
            // update leaves IsActive, CreatedBy and CreatedDate untouched. The result is 1 on an
            // insert, 2 on an update, and 0 when nothing was written.
            if (objSkills.SkillId == 0)
            {
                return Db.Execute(@"INSERT INTO Skills (SkillName, OrderNo, IsActive, CreatedBy, UpdatedBy, CreatedDate, UpdatedDate)
                    VALUES (@SkillName, @OrderNo, @IsActive, @CreatedBy, @UpdatedBy, @CreatedDate, @UpdatedDate)", objSkills);
            }
            return Db.Execute(@"UPDATE Skills SET SkillName = @SkillName, OrderNo = @OrderNo, UpdatedBy = @UpdatedBy, UpdatedDate = @UpdatedDate
                WHERE SkillId = @SkillId", objSkills) * 2;
        }

        /// <summary>Switches IsActive.</summary>
        public long UpdateSkillsStatus(long SkillId)
        {
            // Flips 1 to 0 and 0 to 1, as long as IsActive holds only those values.
            return Db.Execute("UPDATE Skills SET IsActive = 1 - IsActive WHERE SkillId = @SkillId", new { SkillId });
        }

        public long DeleteSkills(long SkillId)
        {
            return Db.Execute("DELETE FROM Skills WHERE SkillId = @SkillId", new { SkillId });
        }

        public long UpdateSkillsDisplayOrder(long SkillId, int OrderNo)
        {
            // Only this skill changes; the other skills keep their OrderNo, so equal numbers end
            // up ordered by name.
            return Db.Execute("UPDATE Skills SET OrderNo = @OrderNo WHERE SkillId = @SkillId", new { SkillId, OrderNo });
        }
    }
}
