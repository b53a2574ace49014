-- Schema of SqlDatabaseLogProvider: the log table, the table type that Flush inserts from, and
-- the version that the provider checks. Batches are split by GO lines, as sqlcmd takes them.
CREATE TABLE [Log] (
    [DateTime] datetime2 NOT NULL,
    [Application] varchar(100) NOT NULL,
    [Source] varchar(100) NOT NULL,
    [Type] tinyint NOT NULL,
    [Message] varchar(max) NOT NULL,
    [User] varchar(50) NOT NULL
)
GO
CREATE TYPE [dbo].[LogEntry] AS TABLE (
    [DateTime] datetime2 NOT NULL,
    [Application] varchar(100) NOT NULL,
    [Source] varchar(100) NOT NULL,
    [Type] tinyint NOT NULL,
    [Message] varchar(max) NOT NULL,
    [User] varchar(50) NOT NULL
)
GO
CREATE TABLE [DatabaseVersion] (
    [Application] varchar(100) NOT NULL PRIMARY KEY,
    [Version] varchar(20) NOT NULL
)
GO
INSERT INTO [DatabaseVersion] ([Application], [Version]) VALUES ('Em2sSqlDatabaseLogProvider', '1.4.0.0')
GO
