-- SQL Server objects the app reaches directly: the Identity tables AuthService maps through SqlServerDbContext,
-- the member-role sync (DataSyncDownService, SqlServerAdminRoleSyncService, SqlServerMemberRoleService) and the
-- federation-admin member jobs (DirectSqlServerMemberLeagueService). Role ids are the ones the app hard-codes.

CREATE TABLE dbo.AspNetUsers (
    Id NVARCHAR(450) NOT NULL PRIMARY KEY,
    UserName NVARCHAR(256) NULL,
    NormalizedUserName NVARCHAR(256) NULL,
    Email NVARCHAR(256) NULL,
    NormalizedEmail NVARCHAR(256) NULL,
    EmailConfirmed BIT NOT NULL,
    PasswordHash NVARCHAR(MAX) NULL,
    SecurityStamp NVARCHAR(MAX) NULL,
    ConcurrencyStamp NVARCHAR(MAX) NULL,
    PhoneNumber NVARCHAR(MAX) NULL,
    PhoneNumberConfirmed BIT NOT NULL,
    TwoFactorEnabled BIT NOT NULL,
    LockoutEnd DATETIMEOFFSET NULL,
    LockoutEnabled BIT NOT NULL,
    AccessFailedCount INT NOT NULL,
    FirstName NVARCHAR(256) NOT NULL DEFAULT '',
    LastName NVARCHAR(256) NOT NULL DEFAULT '',
    AssociationMemberCode NVARCHAR(50) NOT NULL DEFAULT ''
);

CREATE TABLE dbo.AspNetRoles (
    Id NVARCHAR(450) NOT NULL PRIMARY KEY,
    Name NVARCHAR(256) NULL,
    NormalizedName NVARCHAR(256) NULL,
    ConcurrencyStamp NVARCHAR(MAX) NULL
);

CREATE TABLE dbo.AspNetUserRoles (
    UserId NVARCHAR(450) NOT NULL,
    RoleId NVARCHAR(450) NOT NULL,
    CONSTRAINT PK_AspNetUserRoles PRIMARY KEY (UserId, RoleId)
);

CREATE TABLE dbo.Members (
    MemberId INT IDENTITY(1,1) PRIMARY KEY,
    MemberCode NVARCHAR(50) NULL,
    Name NVARCHAR(100) NULL,
    Surname NVARCHAR(100) NULL,
    Email NVARCHAR(256) NULL,
    IdNumber NVARCHAR(50) NULL,
    Cellphone NVARCHAR(50) NULL,
    GenderId INT NULL,
    RegistrationTypeId INT NULL,
    IsActive BIT NULL,
    DateFrom DATETIME NULL,
    DateTo DATETIME NULL,
    DateUpsert DATETIME NULL,
    DateTimeActioned DATETIME NULL,
    StatusActioned NVARCHAR(50) NULL,
    MembershipStatus NVARCHAR(50) NULL
);

CREATE TABLE dbo.SqlServerMemberRoles (
    SqlServerMemberRoleId INT IDENTITY(1,1) PRIMARY KEY,
    MemberId INT NULL,
    RoleId NVARCHAR(450) NOT NULL,
    MemberEmail NVARCHAR(256) NULL,
    IsSynced BIT NULL
);

CREATE TABLE dbo.CalendarSeasons (
    CalendarSeasonId INT IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(100) NULL,
    Description NVARCHAR(200) NULL,
    IsCurrent BIT NOT NULL DEFAULT 0,
    Ccyy INT NULL
);

CREATE TABLE dbo.AssociationFederations (
    AssociationFederationId INT IDENTITY(1,1) PRIMARY KEY,
    AssociationId INT NOT NULL,
    Name NVARCHAR(200) NULL,
    Description NVARCHAR(200) NULL
);

CREATE TABLE dbo.AssociationFederationAffiliates (
    AssociationFederationAffiliateId INT IDENTITY(1,1) PRIMARY KEY,
    AssociationFederationId INT NOT NULL,
    Name NVARCHAR(200) NULL
);

CREATE TABLE dbo.AssociationMembersV1 (
    AssociationMemberV1Id INT IDENTITY(1,1) PRIMARY KEY,
    MemberId INT NOT NULL,
    AssociationMemberCode NVARCHAR(50) NULL,
    AssociationId INT NULL,
    CalendarSeasonId INT NULL,
    CalendarSeasonText NVARCHAR(200) NULL,
    AssociationMemberDateFrom DATETIME NULL,
    AssociationMemberDateTo DATETIME NULL,
    IsActive BIT NULL
);

CREATE TABLE dbo.FederationMembersV1 (
    FederationMemberV1Id INT IDENTITY(1,1) PRIMARY KEY,
    AssociationMemberV1Id INT NOT NULL,
    AssociationFederationId INT NULL,
    FederationMemberDateFrom DATETIME NULL,
    FederationMemberDateTo DATETIME NULL,
    CalendarSeasonId INT NULL,
    CalendarSeasonText NVARCHAR(200) NULL,
    IsActive BIT NULL,
    AssociationMemberCode NVARCHAR(50) NULL,
    StatusActioned NVARCHAR(50) NULL,
    DateTimeActioned DATETIME NULL
);

CREATE TABLE dbo.AffiliateMembersV1 (
    AffiliateMemberV1Id INT IDENTITY(1,1) PRIMARY KEY,
    FederationMemberV1Id INT NOT NULL,
    AssociationFederationAffiliateId INT NOT NULL,
    CalendarSeasonId INT NULL,
    AffiliateMemberDateFrom DATETIME NULL,
    AffiliatMemberDateTo DATETIME NULL,
    IsActive BIT NULL,
    DateTimeActioned DATETIME NULL,
    StatusActioned NVARCHAR(50) NULL
);

CREATE TABLE dbo.AffiliateLeaguesV1 (
    AffiliateLeagueV1Id INT IDENTITY(1,1) PRIMARY KEY,
    LeagueId INT NULL,
    GenderId INT NULL,
    AssociationFederationAffiliateId INT NOT NULL,
    CalendarSeasonId INT NULL,
    AffiliateLeagueName NVARCHAR(200) NULL,
    IsActive BIT NULL
);

CREATE TABLE dbo.AffiliateLeagueMembersV1 (
    AffiliateLeagueMemberV1Id INT IDENTITY(1,1) PRIMARY KEY,
    AffiliateMemberV1Id INT NOT NULL,
    AffiliateLeagueV1Id INT NOT NULL,
    CalendarSeasonId INT NULL,
    PlayerNumber NVARCHAR(10) NULL,
    IsCaptain BIT NULL,
    IsViceCaptain BIT NULL
);
GO

CREATE VIEW dbo.vw_SqlServerMemberRoles AS
SELECT mr.SqlServerMemberRoleId, mr.MemberId, mr.RoleId, m.MemberCode, m.Name AS MemberName, m.Surname AS MemberSurname,
       mr.MemberEmail, r.Name AS RoleName, mr.IsSynced
FROM dbo.SqlServerMemberRoles mr
LEFT JOIN dbo.Members m ON m.MemberId = mr.MemberId
LEFT JOIN dbo.AspNetRoles r ON r.Id = mr.RoleId;
GO

CREATE SCHEMA appuser_schema;
GO

-- Every affiliate member of a season with the league (team) assignment of that season, if any.
CREATE VIEW appuser_schema.vw_AffiliateLeagueMembers AS
SELECT m.MemberId, m.MemberCode, m.Name, m.Surname, m.Email, m.Cellphone, m.GenderId,
       am.AssociationFederationAffiliateId, am.CalendarSeasonId, am.AffiliateMemberV1Id,
       al.AffiliateLeagueV1Id, al.AffiliateLeagueName, alm.AffiliateLeagueMemberV1Id, alm.PlayerNumber
FROM dbo.Members m
INNER JOIN dbo.AssociationMembersV1 asm ON asm.MemberId = m.MemberId
INNER JOIN dbo.FederationMembersV1 fm ON fm.AssociationMemberV1Id = asm.AssociationMemberV1Id
INNER JOIN dbo.AffiliateMembersV1 am ON am.FederationMemberV1Id = fm.FederationMemberV1Id
LEFT JOIN dbo.AffiliateLeagueMembersV1 alm ON alm.AffiliateMemberV1Id = am.AffiliateMemberV1Id AND alm.CalendarSeasonId = am.CalendarSeasonId
LEFT JOIN dbo.AffiliateLeaguesV1 al ON al.AffiliateLeagueV1Id = alm.AffiliateLeagueV1Id;
GO

INSERT INTO dbo.AspNetRoles (Id, Name, NormalizedName) VALUES
    ('938A71C2-A9DB-4BAA-AC54-721AD926FC6F', 'SuperUser', 'SUPERUSER'),
    ('9AB8B53C-F1DB-4EDF-BB2D-64F5ECED077D', 'FederationAdmin', 'FEDERATIONADMIN'),
    ('520a222a-49aa-4b55-b0d4-9e2eecf3a778', 'AffiliateAdmin', 'AFFILIATEADMIN'),
    ('9722F9A2-AF8D-4251-A651-803BA2BEA110', 'TechTable', 'TECHTABLE'),
    ('E6964D56-C24C-4E17-94A4-9D5E8C6D59A3', 'TechTableAdmin', 'TECHTABLEADMIN'),
    ('637B527B-2E04-4798-8D48-7D78F38138A5', 'Umpire', 'UMPIRE'),
    ('B84087CC-35A2-4556-A33B-6944E39FE27C', 'TeamManagerCoach', 'TEAMMANAGERCOACH'),
    ('74DDC751-A1D9-435F-9EFE-006E47BF2034', 'Member', 'MEMBER');
