-- Schema of the tables the module's SQL reads and writes.
-- T-SQL that SQL Server runs and the SQL Server stand-in (stubs/SqlServer) accepts.
-- Batches are separated by lines holding only GO; run it once on an empty database.
CREATE SCHEMA SSCommon
GO
CREATE SCHEMA HM
GO
CREATE TABLE SSCommon.STContractors (
    id int IDENTITY(1,1) PRIMARY KEY,
    Shortcut nvarchar(50) NOT NULL,
    Name nvarchar(255) NULL,
    Nip nvarchar(20) NULL,
    Place nvarchar(100) NULL,
    IsActive bit NOT NULL DEFAULT 1,
    MarkerId int NULL
)
GO
CREATE TABLE SSCommon.STElements (
    ElementId int IDENTITY(1,1) PRIMARY KEY,
    Guid uniqueidentifier NOT NULL,
    Name nvarchar(255) NULL,
    DictionaryGuid uniqueidentifier NULL
)
GO
CREATE TABLE SSCommon.STUserRightsGroups (
    UserId int NOT NULL,
    ContractorRightGroup int NOT NULL
)
GO
CREATE TABLE HM.Directories (
    id int PRIMARY KEY,
    path nvarchar(400) NOT NULL
)
GO
CREATE TABLE HM.ContractorCatalog (
    id int PRIMARY KEY
)
GO
CREATE TABLE SSCommon.STContractorBankAccounts (
    id int IDENTITY(1,1) PRIMARY KEY,
    Guid uniqueidentifier NULL,
    ContractorId int NOT NULL,
    AccountNo nvarchar(50) NOT NULL,
    IsElectronic bit NOT NULL DEFAULT 0,
    IsActive bit NOT NULL DEFAULT 1,
    IsVatAccount bit NOT NULL DEFAULT 0,
    WhiteList bit NOT NULL DEFAULT 0,
    WhiteListDate datetime NULL
)
GO
CREATE TABLE SSCommon.STBankAccountWhiteListChecks (
    id int IDENTITY(1,1) PRIMARY KEY,
    ContractorId int NOT NULL,
    BankAccountId int NULL,
    Nip nvarchar(20) NULL,
    AccountNo nvarchar(50) NOT NULL,
    CheckDate datetime NOT NULL,
    CheckTime datetime NOT NULL,
    OnWhiteList bit NOT NULL,
    FlatFile bit NOT NULL
)
GO
CREATE TABLE SSCommon.STVatPayerStatusChecks (
    id int IDENTITY(1,1) PRIMARY KEY,
    ContractorId int NULL,
    Nip nvarchar(20) NOT NULL,
    Name nvarchar(255) NULL,
    StatusVat nvarchar(50) NULL,
    Regon nvarchar(20) NULL,
    CheckDate datetime NOT NULL,
    CheckTime datetime NOT NULL,
    RequestId nvarchar(50) NULL
)
GO
CREATE TABLE SSCommon.STContactPersons (
    id int IDENTITY(1,1) PRIMARY KEY,
    ContractorId int NOT NULL,
    FirstName nvarchar(100) NULL,
    SurName nvarchar(100) NULL,
    Telephone nvarchar(50) NULL,
    Email nvarchar(100) NULL
)
GO
