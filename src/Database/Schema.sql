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
    Subject nvarchar(50) NULL,
    Nip nvarchar(20) NULL,
    Regon nvarchar(20) NULL,
    Pesel nvarchar(20) NULL,
    Vies bit NOT NULL DEFAULT 0,
    VatPayerActive bit NOT NULL DEFAULT 0,
    LinkedUnit bit NOT NULL DEFAULT 0,
    FirstName nvarchar(100) NULL,
    SurName nvarchar(100) NULL,
    PostalCode nvarchar(20) NULL,
    Place nvarchar(100) NULL,
    Street nvarchar(100) NULL,
    HouseNo nvarchar(20) NULL,
    ApartmentNo nvarchar(20) NULL,
    Province nvarchar(50) NULL,
    Country int NULL,
    ContactFirstName nvarchar(100) NULL,
    ContactSurName nvarchar(100) NULL,
    Telephone1 nvarchar(50) NULL,
    Telephone2 nvarchar(50) NULL,
    Fax nvarchar(50) NULL,
    Email nvarchar(100) NULL,
    PayRegistryId int NULL,
    PaymentFormId int NULL,
    DiscountPercent float NOT NULL DEFAULT 0,
    IsLimitActive bit NOT NULL DEFAULT 0,
    LimitCurrency nvarchar(10) NULL,
    LimitValue float NOT NULL DEFAULT 0,
    PriceNegotiation bit NOT NULL DEFAULT 0,
    Status nvarchar(50) NULL,
    ContractorKindId int NULL,
    CatalogId int NULL,
    IsActive bit NOT NULL DEFAULT 1,
    MarkerId int NULL
)
GO
CREATE TABLE SSCommon.STContractorNotes (
    ContractorId int PRIMARY KEY,
    Note nvarchar(max) NULL
)
GO
-- Custom fields of contractors; Type is the .NET type's full name (System.String, System.Int32, System.Decimal,
-- System.Double, System.Int16, System.Int64, System.DateTime, System.Boolean); a field with an ElementKindGuid holds
-- an element of that dictionary (SSCommon.STElements) by its id.
CREATE TABLE SSCommon.STCustomFieldDefinitions (
    Id int IDENTITY(1,1) PRIMARY KEY,
    Symbol nvarchar(50) NOT NULL,
    VisibleName nvarchar(100) NOT NULL,
    Description nvarchar(255) NULL,
    Type nvarchar(100) NOT NULL,
    IsReadOnly bit NOT NULL DEFAULT 0,
    ElementKindGuid uniqueidentifier NULL
)
GO
-- Values are kept as invariant-culture text (dates as yyyy-MM-ddTHH:mm:ss).
CREATE TABLE SSCommon.STContractorCustomFieldValues (
    ContractorId int NOT NULL,
    DefinitionId int NOT NULL,
    Value nvarchar(max) NULL,
    PRIMARY KEY (ContractorId, DefinitionId)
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
