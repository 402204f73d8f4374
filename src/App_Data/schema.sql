-- The site's SQLite database; start.sh creates App_Data/LanleRia.db from this file when it is missing.
CREATE TABLE Roles (RoleId INTEGER PRIMARY KEY, RoleName TEXT NOT NULL);
CREATE TABLE Users (UserId INTEGER PRIMARY KEY AUTOINCREMENT, FirstName TEXT, LastName TEXT, Email TEXT, Password TEXT,
    IsApproved INTEGER DEFAULT 0, IsLockedOut INTEGER DEFAULT 0, IsActivated INTEGER DEFAULT 0, IsActive INTEGER DEFAULT 1,
    RegistrationGUID TEXT, CreatedBy TEXT, UpdatedBy TEXT, CreatedDate TEXT, UpdatedDate TEXT);
CREATE TABLE UserRoles (UserId INTEGER NOT NULL, RoleId INTEGER NOT NULL);
CREATE VIEW UserDetails AS SELECT u.*, (SELECT group_concat(r.RoleName) FROM UserRoles ur JOIN Roles r ON r.RoleId = ur.RoleId
    WHERE ur.UserId = u.UserId) AS RoleName FROM Users u;
CREATE TABLE UserEducations (UserId INTEGER NOT NULL, Qualification TEXT, Institute TEXT);
CREATE TABLE UserEmploymentHistory (UserId INTEGER NOT NULL, Company TEXT, Designation TEXT);
CREATE TABLE LogReport (LogReportId INTEGER PRIMARY KEY AUTOINCREMENT, LogTitle TEXT, LogDescription TEXT, InsertedTime TEXT);
CREATE TABLE MailTemplates (MailTemplateId INTEGER PRIMARY KEY AUTOINCREMENT, TemplateName TEXT, Subject TEXT, Description TEXT,
    IsActive INTEGER DEFAULT 1, UpdatedBy TEXT, UpdatedTime TEXT);
CREATE TABLE Enquiries (EnquiryId INTEGER PRIMARY KEY AUTOINCREMENT, EventId INTEGER DEFAULT 0, Name TEXT, Email TEXT, Phone TEXT,
    Message TEXT, Status TEXT, IsActive INTEGER DEFAULT 1, InsertedTime TEXT);
CREATE TABLE Skills (SkillId INTEGER PRIMARY KEY AUTOINCREMENT, SkillName TEXT, OrderNo INTEGER DEFAULT 0, IsActive INTEGER DEFAULT 1,
    CreatedBy TEXT, UpdatedBy TEXT, CreatedDate TEXT, UpdatedDate TEXT);
CREATE TABLE Carriers (CarrierId INTEGER PRIMARY KEY AUTOINCREMENT, JobTitle TEXT, Description TEXT);
CREATE TABLE CarrierRegistrations (CarrierRegistrationId INTEGER PRIMARY KEY AUTOINCREMENT, CarrierId INTEGER, FirstName TEXT,
    LastName TEXT, Email TEXT, Phone TEXT, linkedURL TEXT, WebsiteURL TEXT, ResumeURL TEXT, IpAddress TEXT, CreatedBy TEXT,
    UpdatedBy TEXT, InsertedTime TEXT);
CREATE TABLE AppInfo (SiteName TEXT, BaseUrl TEXT, CompanyEmail TEXT, CompanyPhone TEXT, FacebookUrl TEXT, TwitterUrl TEXT,
    YoutubeUrl TEXT, GooglePlusUrl TEXT);
-- MenuGroup: Menu1, Menu2, Menu3, Menu4, Footer or QuickLinks.
CREATE TABLE MenuItems (MenuItemId INTEGER PRIMARY KEY AUTOINCREMENT, MenuGroup TEXT, Title TEXT, Url TEXT, OrderNo INTEGER DEFAULT 0);
-- The home page shows the pages named IntelligentWorld, RealWorld, RealApplications and CustomPatners.
CREATE TABLE PageDetails (PageId INTEGER PRIMARY KEY AUTOINCREMENT, PageName TEXT, PageTitle TEXT, Description TEXT);

INSERT INTO Roles (RoleId, RoleName) VALUES (1, 'SuperAdmin'), (2, 'Recruiter'), (3, 'StaffAdmin'), (4, 'Employer'),
    (5, 'SubAdmin'), (32, 'Student'), (33, 'EndUser');

INSERT INTO MailTemplates (MailTemplateId, TemplateName, Subject, Description, UpdatedTime) VALUES
(3, 'New User', 'Your new account',
 '<p>Dear [UserName],</p><p>An account was made for you at [baseurl].</p><p>Email: [NewUserEmail]<br />Password: [Password]</p>', datetime('now')),
(5, 'Forgot Password', 'Your password details',
 '<p>Dear [UserName],</p><p>Your new password for [baseurl]:</p><p>Email: [NewUserEmail]<br />Password: [Password]</p><p>Questions: [TEmail]</p>', datetime('now')),
(6, 'User Carrier Registrations', 'Thank you for applying',
 '<p>Dear [UserName],</p><p>We have your application ([Email]) at [SiteName] and will reply soon.</p><p>[TEmail] [TPhone]</p>', datetime('now')),
(7, 'Career Registration for Admin', 'New job application',
 '<p>[Name] applied for [JobTitle].</p><p>Email: [Email]<br />Phone: [Phone]<br />LinkedIn: [linkedurl]<br />Website: [website]</p><p>[SiteName]</p>', datetime('now')),
(8, 'User Enquiry', 'Thank you for your enquiry',
 '<p>Dear [UserName],</p><p>We have your enquiry and will reply soon.</p><p>[SiteName] - [usersiteurl] - [TEmail]</p>', datetime('now'));

INSERT INTO AppInfo (SiteName, BaseUrl, CompanyEmail, CompanyPhone, FacebookUrl, TwitterUrl, YoutubeUrl, GooglePlusUrl)
VALUES ('LanleRia', 'http://127.0.0.1:8080/', 'admin@lanleria.local', '', '', '', '', '');

-- The SuperAdmin has no password: its first one comes through Forgot Password on the sign-in page.
INSERT INTO Users (UserId, FirstName, LastName, Email, IsApproved, IsActivated, CreatedDate, UpdatedDate)
VALUES (1, 'Super', 'Admin', 'admin@lanleria.local', 1, 1, datetime('now'), datetime('now'));
INSERT INTO UserRoles (UserId, RoleId) VALUES (1, 1);
