/*
 * Manages user accounts: reads come from UserDetails, and writes go to Users and the UserRoles,
 * UserEducations and UserEmploymentHistory tables, all keyed by UserId. InsertUser creates or
 * updates a user, then appends education and employment rows from XML made by
 * Common.CreateXMLForObject. UpdateUserAccess replaces a user's roles, and Roles lists every role
 * for GetUserRolesList.
 */
using System;
using System.Collections.Generic;

namespace LanleRia.DAL
{
    public class Users
    {
        /// <summary>
        /// RoleIds is a comma list, and wrapping both sides in commas makes "2,15" match role 15
        /// through ',2,15,' LIKE '%,15,%' but not role 5. An IsActivated of 2 means either state,
        /// and UserId 0 or Search '' applies no filter.
        /// </summary>
        const string ListFilter = @"UserDetails WHERE (@UserId = 0 OR UserId = @UserId)
            AND (@RoleIds = '' OR EXISTS (SELECT 1 FROM UserRoles ur WHERE ur.UserId = UserDetails.UserId AND ',' || @RoleIds || ',' LIKE '%,' || ur.RoleId || ',%'))
            AND (@IsActivated = 2 OR IsActivated = @IsActivated)
            AND (ifnull(FirstName, '') || ' ' || ifnull(LastName, '') || ' ' || ifnull(Email, '') LIKE '%' || @Search || '%')";

        public Entities.Users GetUserByEmail(string Email, out int result)
        {
            return Db.One<Entities.Users>("SELECT * FROM UserDetails WHERE Email = @Email", out result, new { Email });
        }

        /// <summary>The first name stands as the user name.</summary>
        public Entities.Users GetUserByUserName(string UserName, out int result)
        {
            // When several users share a first name, the first row returned wins.
            return Db.One<Entities.Users>("SELECT * FROM UserDetails WHERE FirstName = @UserName", out result, new { UserName });
        }

        public Entities.Users GetUserDetailsById(long UserId, ref int result)
        {
            return Db.One<Entities.Users>("SELECT * FROM UserDetails WHERE UserId = @UserId", out result, new { UserId });
        }

        public string GetPassword(long UserId, out int result)
        {
            // On a miss, result is 0 and the empty user's null Password is returned.
            return Db.One<Entities.Users>("SELECT Password FROM Users WHERE UserId = @UserId", out result, new { UserId }).Password;
        }

        public long ChangePassword(long UserId, string Password)
        {
            // The password is stored exactly as passed; any encryption happens before this call.
            return Db.Execute("UPDATE Users SET Password = @Password, UpdatedDate = @Now WHERE UserId = @UserId", new { UserId, Password, Now = DateTime.UtcNow });
        }

        public long UnlockUser(long UserId)
        {
            return Db.Execute("UPDATE Users SET IsLockedOut = 0 WHERE UserId = @UserId", new { UserId });
        }

        public long UpdateRegistrationGUID(long UserId, string IsActivated, Guid RegistrationGUID)
        {
            // Only the exact string "true" activates the user, so "True" or null sets false. The
            // Guid is bound as text.
            return Db.Execute("UPDATE Users SET IsActivated = @IsActivated, RegistrationGUID = @RegistrationGUID WHERE UserId = @UserId",
                new { UserId, IsActivated = IsActivated == "true", RegistrationGUID });
        }

        public List<Entities.Users> GetUserListByVariable(long UserId, string RoleIds, long IsActivated, string Search, string SortExpression, int PageNo, int Items, ref int TotalRecord)
        {
            // TotalRecord counts every match before paging.
            return Db.Page<Entities.Users>(ListFilter, SortExpression, PageNo, Items, ref TotalRecord, new { UserId, RoleIds, IsActivated, Search });
        }

        /// <summary>1 when the user was inserted, 2 when the given UserId was updated.</summary>
        public long InsertUser(Entities.Users objUser, string QualificationXML, string ExperianceXML, ref long InsertUserId)
        {
            // result starts at 2 for the update path and becomes 1 after an insert.
            long result = 2;
            if (objUser.UserId == 0)
            {
                // The new rowid is written back into objUser.UserId, so the role, education and
                // employment rows below use it and InsertUserId can report it.
                objUser.UserId = Db.Insert(@"INSERT INTO Users (FirstName, LastName, Email, Password, IsApproved, IsLockedOut, IsActivated, IsActive,
                    RegistrationGUID, CreatedBy, UpdatedBy, CreatedDate, UpdatedDate) VALUES (@FirstName, @LastName, @Email, @Password, @IsApproved,
                    @IsLockedOut, @IsActivated, @IsActive, @RegistrationGUID, @CreatedBy, @UpdatedBy, @CreatedDate, @UpdatedDate)", objUser);
                // Empty entries are dropped, so "1,,3" adds roles 1 and 3, and a null RoleIds adds
                // none; on an update, roles are not touched.
                foreach (string RoleId in (objUser.RoleIds ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Db.Execute("INSERT INTO UserRoles (UserId, RoleId) VALUES (@UserId, @RoleId)", new { objUser.UserId, RoleId });
                }
                result = 1;
            }
            else if (UpdateUser(objUser) != 1)
            {
                // A failed update returns 0 before any XML rows are written and leaves
                // InsertUserId unchanged.
                return 0;
            }
            // These rows are appended on both paths, not replaced. Each Execute opens its own
            // connection, so rows already written stay if a later one fails.
            foreach (var row in Db.FromXml<Entities.UserEducations>(QualificationXML))
            {
                // row supplies @Qualification and @Institute, and the second object supplies
                // @UserId.
                Db.Execute("INSERT INTO UserEducations (UserId, Qualification, Institute) VALUES (@UserId, @Qualification, @Institute)", row, new { objUser.UserId });
            }
            foreach (var row in Db.FromXml<Entities.UserEmploymentHistory>(ExperianceXML))
            {
                Db.Execute("INSERT INTO UserEmploymentHistory (UserId, Company, Designation) VALUES (@UserId, @Company, @Designation)", row, new { objUser.UserId });
            }
            InsertUserId = objUser.UserId;
            return result;
        }

        public long UpdateUser(Entities.Users objUser)
        {
            // Password and the approval, lock and activation flags are left as they are.
            return Db.Execute(@"UPDATE Users SET FirstName = @FirstName, LastName = @LastName, Email = @Email, UpdatedBy = @UpdatedBy,
                UpdatedDate = @Now WHERE UserId = @UserId", objUser, new { Now = DateTime.UtcNow });
        }

        /// <summary>Switches IsApproved, which sign-in checks.</summary>
        public long UpdateUserStatus(long UserId)
        {
            return Db.Execute("UPDATE Users SET IsApproved = 1 - IsApproved WHERE UserId = @UserId", new { UserId });
        }

        public long DeleteUser(long UserId)
        {
            // One command runs all four deletes, removing the child rows before the Users row; the
            // result is 1 when the batch reports changed rows.
            return Db.Execute(@"DELETE FROM UserRoles WHERE UserId = @UserId; DELETE FROM UserEducations WHERE UserId = @UserId;
                DELETE FROM UserEmploymentHistory WHERE UserId = @UserId; DELETE FROM Users WHERE UserId = @UserId", new { UserId });
        }

        public List<Entities.Roles> GetUserRolesList(ref int TotalRecord)
        {
            // Returns every role, not only the ones this user holds.
            return new Roles().GetRolesList(ref TotalRecord);
        }

        public List<Entities.Roles> GetUserRolesListById(long UserId, ref int TotalRecord)
        {
            // Only the roles the user holds are returned; TotalRecord is their number.
            return Db.List<Entities.Roles>("SELECT r.* FROM Roles r JOIN UserRoles ur ON ur.RoleId = r.RoleId WHERE ur.UserId = @UserId", ref TotalRecord, new { UserId });
        }

        public long UpdateUserAccess(Entities.UserRoles objUserRoles)
        {
            // Roles are replaced: all are removed first, then each id in RoleIds is added, so a
            // null or empty list leaves the user with none. The method always returns 1.
            Db.Execute("DELETE FROM UserRoles WHERE UserId = @UserId", new { objUserRoles.UserId });
            foreach (long RoleId in objUserRoles.RoleIds ?? new List<long>())
            {
                Db.Execute("INSERT INTO UserRoles (UserId, RoleId) VALUES (@UserId, @RoleId)", new { objUserRoles.UserId, RoleId });
            }
            return 1;
        }

        public long InsertLogReport(Entities.LogReport objLog)
        {
            // Only the rows inside XMLLogCounts are written, each stamped with UTC now; null or
            // empty XML writes nothing but still returns 1.
            foreach (var row in Db.FromXml<Entities.LogReport>(objLog.XMLLogCounts))
            {
                Db.Execute("INSERT INTO LogReport (LogTitle, LogDescription, InsertedTime) VALUES (@LogTitle, @LogDescription, @Now)", row, new { Now = DateTime.UtcNow });
            }
            return 1;
        }
    }

    public class Roles
    {
        public List<Entities.Roles> GetRolesList(ref int TotalRecord)
        {
            // Every role, ordered by RoleId.
            return Db.List<Entities.Roles>("SELECT * FROM Roles ORDER BY RoleId", ref TotalRecord);
        }
    }
}
