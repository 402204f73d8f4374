/*
 * Plain property bags that Db fills and reads. Db.List sets each property from the column with
 * exactly the same name, and Db.Command binds every public property as @Name. Renaming a property
 * therefore changes both the column it reads and the SQL parameter it supplies. UserEducations,
 * UserEmploymentHistory and LogReport also travel as XML lists through Common.CreateXMLForObject
 * and Db.FromXml.
 */
using System;
using System.Collections.Generic;

namespace LanleRia.Entities
{
    public class Users
    {
        public long UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string RoleName { get; set; }
        /// <summary>
        /// Comma-separated role ids that InsertUser reads, such as "1,3"; UserRoles carries the
        /// same ids as a list.
        /// </summary>
        public string RoleIds { get; set; }
        public bool IsApproved { get; set; }
        public bool IsLockedOut { get; set; }
        /// <summary>
        /// SQLite integers reach these bools through Convert.ChangeType, with any nonzero value
        /// read as true.
        /// </summary>
        public bool IsActivated { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Bound as text by Db.Command and parsed back with Guid.Parse when read.
        /// </summary>
        public Guid RegistrationGUID { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }

    public class Roles
    {
        public long RoleId { get; set; }
        public string RoleName { get; set; }
    }

    public class UserRoles
    {
        public long UserId { get; set; }
        /// <summary>
        /// UpdateUserAccess replaces the user's whole role set with this list; null means no roles.
        /// </summary>
        public List<long> RoleIds { get; set; }
    }

    public class UserEducations
    {
        /// <summary>
        /// There is no UserId here; InsertUser supplies it separately when writing these rows.
        /// </summary>
        public string Qualification { get; set; }
        public string Institute { get; set; }
    }

    public class UserEmploymentHistory
    {
        /// <summary>
        /// As with UserEducations, InsertUser adds the UserId when writing these rows.
        /// </summary>
        public string Company { get; set; }
        public string Designation { get; set; }
    }

    public class ChangePasswordModel
    {
        public long UserId { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }

    public class LogReport
    {
        public string LogTitle { get; set; }
        public string LogDescription { get; set; }
        /// <summary>
        /// Holds a serialized List&lt;LogReport&gt; whose items InsertLogReport writes.
        /// </summary>
        public string XMLLogCounts { get; set; }
    }

    public class MailTemplates
    {
        public long MailTemplateId { get; set; }
        public string TemplateName { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime UpdatedTime { get; set; }
    }

    public class Enquiries
    {
        public long EnquiryId { get; set; }
        /// <summary>
        /// An EventId of 0 in the enquiry filter means every event.
        /// </summary>
        public long EventId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Message { get; set; }
        public string Status { get; set; }
        public bool IsActive { get; set; }
        public DateTime InsertedTime { get; set; }
    }

    public class Skills
    {
        public long SkillId { get; set; }
        public string SkillName { get; set; }
        /// <summary>
        /// Display position in GetSkillsList, lowest first.
        /// </summary>
        public int OrderNo { get; set; }
        public bool IsActive { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }

    public class Carriers
    {
        public long CarrierId { get; set; }
        public string JobTitle { get; set; }
        public string Description { get; set; }
    }

    public class CarrierRegistrations
    {
        public long CarrierRegistrationId { get; set; }
        public long CarrierId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string linkedURL { get; set; }
        public string WebsiteURL { get; set; }
        public string ResumeURL { get; set; }
        public string IpAddress { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
    }

    public class AppInfo
    {
        /// <summary>
        /// Filled from the first row of the AppInfo table.
        /// </summary>
        public string SiteName { get; set; }
        public string BaseUrl { get; set; }
        public string CompanyEmail { get; set; }
        public string CompanyPhone { get; set; }
        public string FacebookUrl { get; set; }
        public string TwitterUrl { get; set; }
        public string YoutubeUrl { get; set; }
        public string GooglePlusUrl { get; set; }
    }

    public class MenuItems
    {
        /// <summary>
        /// The MenuGroup, OrderNo and MenuItemId columns have no property here, so Db.List skips
        /// them.
        /// </summary>
        public string Title { get; set; }
        public string Url { get; set; }
    }

    public class PageDetails
    {
        /// <summary>
        /// PageId and PageName are the two keys PageDetails looks pages up by.
        /// </summary>
        public long PageId { get; set; }
        public string PageName { get; set; }
        public string PageTitle { get; set; }
        public string Description { get; set; }
    }
}
