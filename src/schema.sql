-- Schema of the back office database. Apply with: mariadb < src/schema.sql
-- It can be applied again to a server that already has it. The relationships live in the EF model
-- (src/Entities/RpcDbContext.cs): there are no foreign-key constraints.
CREATE DATABASE IF NOT EXISTS syvinor CHARACTER SET utf8mb4;
USE syvinor;

CREATE TABLE IF NOT EXISTS ActionsLog (
    Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Category longtext NULL,
    Actions longtext NULL,
    Date datetime(6) NULL,
    User int NULL,
    Url longtext NULL,
    Status tinyint(1) NULL,
    Type int NULL,
    UserName longtext NULL
);

CREATE TABLE IF NOT EXISTS AuthPayLog (
    Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ContractorId int NULL,
    WorkerId int NULL,
    AuthorizedToPay int NULL,
    WorkId int NULL,
    Date datetime(6) NOT NULL,
    LastChangedBy int NULL
);

CREATE TABLE IF NOT EXISTS Calendar (
    CalendarId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ParentId int NULL,
    Type longtext NULL,
    Name longtext NULL
);

CREATE TABLE IF NOT EXISTS CalendarHoliday (
    HolidayId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CalendarId int NULL,
    Date datetime(6) NULL,
    Description longtext NULL
);

CREATE TABLE IF NOT EXISTS Category (
    CategoryId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Name longtext NULL
);

CREATE TABLE IF NOT EXISTS DayPlan (
    DayPlanId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PlanDate date NOT NULL,
    WorkId int NOT NULL,
    Planned tinyint(1) NOT NULL,
    IsPastPlan tinyint(1) NULL
);

CREATE TABLE IF NOT EXISTS DayWorkContractor (
    DayWorkContractorId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    WorkId int NOT NULL,
    PlanDate date NOT NULL,
    ContractorId int NOT NULL,
    Status int NOT NULL
);

CREATE TABLE IF NOT EXISTS DayWorkWorker (
    DayWorkPlanId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    WorkId int NULL,
    PlanDate date NULL,
    WorkWorkerId int NULL,
    Planned tinyint(1) NULL,
    Categories longtext NULL,
    Machines longtext NULL,
    AssistStatus tinyint(1) NULL,
    WorkerNote longtext NULL,
    PlanNote longtext NULL,
    AssistedBy longtext NULL,
    AssistFromMobile tinyint unsigned NULL
);

CREATE TABLE IF NOT EXISTS DocumentType (
    DocumentTypeId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Name longtext NULL,
    Abreviation longtext NULL,
    Company int NULL,
    Worker int NULL,
    Freelancer int NULL,
    FreelancerCompany int NULL,
    Subcontractor int NULL,
    `General` int NULL,
    `Specific` int NULL,
    NeverExpired int NULL,
    AuthWork int NULL,
    AuthPay int NULL,
    Subsanable int NULL,
    Note longtext NULL,
    IsActive int NOT NULL,
    Attachments longtext NULL
);

CREATE TABLE IF NOT EXISTS EmailInfo (
    EmailId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Sender longtext NULL,
    Recipients longtext NULL,
    CcRecipients longtext NULL,
    BccRecipients longtext NULL,
    Subject longtext NULL,
    HtmlBody longtext NULL,
    Attachements longtext NULL,
    SentDate datetime(6) NULL,
    Status int NULL,
    WorkStartDate datetime(6) NULL,
    UserId int NULL,
    TemplateId int NOT NULL,
    ContractorId int NULL,
    WorkId int NULL
);

CREATE TABLE IF NOT EXISTS EmailTemplate (
    TemplateId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EventType int NOT NULL,
    Event longtext NULL,
    Description longtext NULL,
    IsTechnical tinyint(1) NOT NULL,
    IsSecurity tinyint(1) NOT NULL,
    IsContractor tinyint(1) NOT NULL,
    IsOtherEmails tinyint(1) NOT NULL,
    OtherEmails longtext NULL,
    EmailSubject longtext NULL,
    EmailBody longtext NULL,
    IsTriggerNow tinyint(1) NOT NULL,
    TriggerType int NULL,
    TriggerDuration int NULL,
    TriggerDays longtext NULL,
    IsActive tinyint unsigned NULL,
    Attachments longtext NULL
);

CREATE TABLE IF NOT EXISTS Machine (
    MachineId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Code longtext NULL,
    Alias longtext NULL
);

CREATE TABLE IF NOT EXISTS Note (
    NoteId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Notes longtext NULL,
    TypeId int NULL,
    KeyId int NULL,
    NoteDate datetime(6) NULL
);

CREATE TABLE IF NOT EXISTS Notifications (
    Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserId int NULL,
    EmailId int NULL,
    Title longtext NULL,
    Description longtext NULL,
    CreatedDate datetime(6) NOT NULL,
    Seen tinyint unsigned NULL,
    RescheduledDate datetime(6) NULL,
    IsDeleted tinyint unsigned NULL
);

CREATE TABLE IF NOT EXISTS Permission (
    PermissionId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Description longtext NULL,
    GroupName varchar(255) NULL
);

CREATE TABLE IF NOT EXISTS `Plan` (
    PlanId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    WorkId int NOT NULL,
    StartDate datetime(6) NULL,
    EndDate datetime(6) NULL,
    UserId int NULL,
    CreatedDate datetime(6) NULL
);

CREATE TABLE IF NOT EXISTS RolePermision (
    Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PermissionId int NOT NULL,
    RoleId int NOT NULL
);

CREATE TABLE IF NOT EXISTS SubContractor (
    SubContractorId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Name longtext NULL,
    CommercialName longtext NULL,
    Abbreviation longtext NULL,
    Cif longtext NULL,
    ContactPerson longtext NULL,
    ContactPhone longtext NULL,
    Email longtext NULL,
    SubContractorType int NULL,
    Owner int NOT NULL,
    ParentId int NULL
);

CREATE TABLE IF NOT EXISTS SubContractorDocument (
    SubContractorDocumentId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    WorkId int NULL,
    SubContractorId int NULL,
    DocumentTypeId int NULL,
    InSubContractor int NULL,
    InWorker int NULL,
    State int NULL,
    Document longtext NULL,
    ExpirationDate datetime(6) NULL,
    UploadedDate datetime(6) NULL,
    Approved int NULL,
    RoleId int NULL,
    Note longtext NULL,
    active tinyint(1) NOT NULL DEFAULT 1,
    FileName longtext NULL
);

CREATE TABLE IF NOT EXISTS User (
    UserId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Activo tinyint(1) NULL,
    Code longtext NULL,
    Email longtext NULL,
    IsLocked tinyint(1) NULL,
    Name longtext NULL,
    Password longtext NULL,
    PasswordExpiryDate datetime(6) NULL,
    RoleId int NOT NULL,
    Token longtext NULL,
    ContractorId int NULL
);

CREATE TABLE IF NOT EXISTS UserEmail (
    EmailId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Email longtext NULL,
    Assigned tinyint(1) NULL
);

CREATE TABLE IF NOT EXISTS UserGroup (
    GroupName varchar(255) NOT NULL PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS UserRole (
    RoleId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Description longtext NULL
);

CREATE TABLE IF NOT EXISTS Work (
    WorkId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Code longtext NULL,
    Alias longtext NULL,
    StartDate datetime(6) NULL,
    EndDate datetime(6) NULL,
    Status int NULL,
    ColorId int NULL,
    Abbreviation longtext NULL,
    EmailConfigured tinyint(1) NULL,
    InitialAdd tinyint(1) NULL,
    CreatedBy int NULL,
    DisplayName longtext NULL,
    Expiration datetime(6) NULL,
    Location longtext NULL,
    SubContractorId int NULL
);

CREATE TABLE IF NOT EXISTS WorkContractor (
    WorkSubcontractorId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    WorkId int NULL,
    ContractorId int NULL,
    ParentId int NULL,
    isactive tinyint(1) NOT NULL
);

CREATE TABLE IF NOT EXISTS WorkMachine (
    WorkMachineId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    WorkId int NULL,
    MachineId int NULL
);

CREATE TABLE IF NOT EXISTS WorkWorker (
    WorkWorkerId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    WorkId int NULL,
    WorkerId int NULL,
    Status int NULL,
    CategoryId int NULL,
    CategoryName longtext NULL
);

CREATE TABLE IF NOT EXISTS Worker (
    WorkerId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Names longtext NULL,
    Surnames longtext NULL,
    Dninumber longtext NULL,
    SubContractorId int NULL,
    FrontPhotoName longtext NULL,
    BackPhotoName longtext NULL,
    WorkerType int NULL,
    IsDeleted tinyint(1) NOT NULL
);

CREATE TABLE IF NOT EXISTS WorkerDocument (
    WorkerDocumentId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
    WorkId int NULL,
    WorkerId int NULL,
    DocumentTypeId int NULL,
    State int NULL,
    Document longtext NULL,
    ExpirationDate datetime(6) NULL,
    UploadedDate datetime(6) NULL,
    Approved int NULL,
    RoleId int NULL,
    Note longtext NULL,
    active tinyint(1) NOT NULL DEFAULT 1,
    FileName longtext NULL
);

-- Each subcontractor's e-mail, where it has one, with each work it is actively linked to, or a NULL workid.
CREATE OR REPLACE VIEW contactemail AS
SELECT s.Email AS email, s.SubContractorId AS contractorId, wc.WorkId AS workid
FROM subcontractor s LEFT JOIN workcontractor wc ON wc.ContractorId = s.SubContractorId AND wc.isactive = 1
WHERE s.Email <> '';

-- Stored procedures that WorkDAO and WorkerDAO CALL. Flags are returned as integers (col+0),
-- because MySql.Data reads tinyint(1) as Boolean and the callers parse them as int.
CREATE OR REPLACE PROCEDURE usp_DeleteEmptyWork()
DELETE FROM work WHERE InitialAdd = 1
    AND NOT EXISTS (SELECT 1 FROM workcontractor wc WHERE wc.WorkId = work.WorkId)
    AND NOT EXISTS (SELECT 1 FROM workworker ww WHERE ww.WorkId = work.WorkId)
    AND NOT EXISTS (SELECT 1 FROM `plan` p WHERE p.WorkId = work.WorkId)
    AND NOT EXISTS (SELECT 1 FROM dayplan dp WHERE dp.WorkId = work.WorkId)
    AND NOT EXISTS (SELECT 1 FROM emailinfo e WHERE e.WorkId = work.WorkId);

CREATE OR REPLACE PROCEDURE usp_GetAllDayPlans(IN pDate DATE)
SELECT w.WorkId, w.Abbreviation, w.Alias, w.DisplayName, w.Code, w.ColorId FROM work w
WHERE EXISTS (SELECT 1 FROM `plan` p WHERE p.WorkId = w.WorkId AND DATE(p.StartDate) <= pDate AND DATE(p.EndDate) >= pDate)
ORDER BY w.Abbreviation;

CREATE OR REPLACE PROCEDURE usp_GetWeekPlanWorks(IN pDate DATE)
SELECT w.WorkId, w.Abbreviation, w.Alias, w.DisplayName, w.Code, w.ColorId FROM work w
WHERE EXISTS (SELECT 1 FROM `plan` p WHERE p.WorkId = w.WorkId AND DATE(p.StartDate) <= pDate + INTERVAL 6 DAY AND DATE(p.EndDate) >= pDate)
ORDER BY w.Abbreviation;

CREATE OR REPLACE PROCEDURE usp_GetWeekPlanWorksOnly(IN pDate DATE)
SELECT w.WorkId, w.Abbreviation, w.Alias, w.DisplayName, w.Code, w.ColorId FROM work w
WHERE EXISTS (SELECT 1 FROM dayplan dp WHERE dp.WorkId = w.WorkId AND dp.PlanDate BETWEEN pDate AND pDate + INTERVAL 6 DAY)
ORDER BY w.Abbreviation;

CREATE OR REPLACE PROCEDURE usp_GetWorkersCountForWorkOnDay(IN pWorkId INT, IN pDate DATE)
SELECT wk.SubContractorId, COUNT(*) AS Workers FROM dayworkworker dww
    INNER JOIN workworker ww ON dww.WorkWorkerId = ww.WorkWorkerId
    INNER JOIN worker wk ON ww.WorkerId = wk.WorkerId
WHERE dww.WorkId = pWorkId AND dww.PlanDate = pDate AND dww.Planned = 1 AND IFNULL(dww.AssistStatus, 0) = 0
    AND wk.SubContractorId IS NOT NULL
GROUP BY wk.SubContractorId;

CREATE OR REPLACE PROCEDURE usp_GetAssistWorkersCountForWorkOnDay(IN pWorkId INT, IN pDate DATE)
SELECT wk.SubContractorId, COUNT(*) AS Workers FROM dayworkworker dww
    INNER JOIN workworker ww ON dww.WorkWorkerId = ww.WorkWorkerId
    INNER JOIN worker wk ON ww.WorkerId = wk.WorkerId
WHERE dww.WorkId = pWorkId AND dww.PlanDate = pDate AND dww.AssistStatus = 1 AND wk.SubContractorId IS NOT NULL
GROUP BY wk.SubContractorId;

CREATE OR REPLACE PROCEDURE usp_GetWorkWorkersForContractor(IN pContractorId INT, IN pWorkId INT)
SELECT ww.WorkWorkerId, ww.WorkId, wk.WorkerId, ww.Status, ww.CategoryName, wk.BackPhotoName, wk.FrontPhotoName,
    wk.SubContractorId, wk.Names
FROM worker wk LEFT JOIN workworker ww ON ww.WorkerId = wk.WorkerId AND ww.WorkId = pWorkId
WHERE wk.SubContractorId = pContractorId AND wk.IsDeleted = 0
GROUP BY wk.WorkerId ORDER BY wk.Names;

CREATE OR REPLACE PROCEDURE usp_GetWorkWorkersForPlan(IN pContractorId INT, IN pWorkId INT)
SELECT ww.WorkWorkerId, ww.WorkId, wk.WorkerId, ww.Status, wk.BackPhotoName, wk.FrontPhotoName, wk.Names
FROM worker wk LEFT JOIN workworker ww ON ww.WorkerId = wk.WorkerId AND ww.WorkId = pWorkId
WHERE wk.SubContractorId = pContractorId AND wk.IsDeleted = 0
GROUP BY wk.WorkerId ORDER BY wk.Names;

CREATE OR REPLACE PROCEDURE usp_GetWorkersForPlannedDayWorkContractor(IN pWorkId INT, IN pContractorId INT, IN pDate DATE)
SELECT wk.WorkerId, CONCAT(wk.Names, ' ', wk.Surnames) AS WorkerName, dww.Planned + 0 AS Planned,
    dww.AssistStatus + 0 AS AssistStatus, wk.FrontPhotoName, wk.BackPhotoName, dww.DayWorkPlanId
FROM dayworkworker dww
    INNER JOIN workworker ww ON dww.WorkWorkerId = ww.WorkWorkerId
    INNER JOIN worker wk ON ww.WorkerId = wk.WorkerId
WHERE dww.WorkId = pWorkId AND dww.PlanDate = pDate AND wk.SubContractorId = pContractorId
ORDER BY WorkerName;

CREATE OR REPLACE PROCEDURE usp_GetWorkersForContractor(IN pWorkId INT, IN pContractorId INT, IN pDate DATE)
SELECT CONCAT(wk.Names, ' ', wk.Surnames) AS WorkerName, wk.FrontPhotoName, wk.BackPhotoName, wk.WorkerId,
    dww.DayWorkPlanId, dww.Planned + 0 AS Planned, dww.AssistStatus + 0 AS AssistStatus
FROM worker wk
    LEFT JOIN workworker ww ON ww.WorkerId = wk.WorkerId AND ww.WorkId = pWorkId
    LEFT JOIN dayworkworker dww ON dww.WorkWorkerId = ww.WorkWorkerId AND dww.WorkId = pWorkId AND dww.PlanDate = pDate
WHERE wk.SubContractorId = pContractorId AND wk.IsDeleted = 0 AND IFNULL(ww.Status, 0) < 9
GROUP BY wk.WorkerId ORDER BY WorkerName;
