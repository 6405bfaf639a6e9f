-- The job database of VelveVio (VelveVio.sdf): its five tables and the SystemConfig rows the programs read.
-- BaseRepository runs it, statement by statement, when the database file does not exist yet;
-- VelveVioRepository.UpdateSchema adds the progress columns of TaskRunHistory and the ApplicationId row.
CREATE TABLE Task (
    TaskID INTEGER PRIMARY KEY AUTOINCREMENT,
    Name nvarchar(256), Description nvarchar(1000), Source nvarchar(4000), SourceRunAsUserID int,
    Destination nvarchar(4000), DestinationRunAsUserID int, StartDateTime datetime, Status bit, RunAsUserID int,
    OptionKey nvarchar(100), OptionFlagValue nvarchar(100), OptionMiscValue nvarchar(100), LogSize int, LogPath nvarchar(4000),
    FileExc nvarchar(4000), FileInc nvarchar(4000), FolderExc nvarchar(4000), FolderInc nvarchar(4000),
    IsMailActive bit, MailTo nvarchar(1000), MailCC nvarchar(1000), MailBCC nvarchar(1000),
    CreatedBy nvarchar(100), CreatedOn datetime, ModifiedBy nvarchar(100), ModifiedOn datetime, NextRunSchedule datetime,
    JobStatus int, RunManual bit, RecurrenceScheduled bit, TaskConcurrency int, RunNow bit NOT NULL DEFAULT 0,
    ManualRunningState int NOT NULL DEFAULT 0, IpAddress nvarchar(256), Port int, MinBlockSizeKB int, UseEncryption int, UseCompression int);

CREATE TABLE Recurrence (
    RecurrenceID INTEGER PRIMARY KEY AUTOINCREMENT, TaskID int,
    StartTime datetime, EndTime datetime, Interval int, Recur nvarchar(10), RecurValue nvarchar(100),
    RecurKey nvarchar(10), RecurKeyValue nvarchar(100), RecurKeyValueCondition nvarchar(100), RecurStartDate datetime,
    RecurType nvarchar(10), RecurTypeCondition nvarchar(20),
    CreatedBy nvarchar(100), CreatedOn datetime, ModifiedBy nvarchar(100), ModifiedOn datetime, RecurrenceCompleted int NOT NULL DEFAULT 0);

CREATE TABLE RunAsUser (
    RunAsUserID INTEGER PRIMARY KEY AUTOINCREMENT,
    AccountName nvarchar(256), UserName nvarchar(256), Password nvarchar(1000), Domain nvarchar(256), IsServiceAccount bit,
    CreatedBy nvarchar(100), CreatedOn datetime, ModifiedBy nvarchar(100), ModifiedOn datetime);

CREATE TABLE SystemConfig (
    SystemConfigID INTEGER PRIMARY KEY AUTOINCREMENT,
    Name nvarchar(100), Value nvarchar(4000), IsActive bit,
    CreatedBy nvarchar(100), CreatedOn datetime, ModifiedBy nvarchar(100), ModifiedOn datetime);

CREATE TABLE TaskRunHistory (
    TaskRunHistoryID INTEGER PRIMARY KEY AUTOINCREMENT,
    TaskID int, StartTime datetime, EndTime datetime, Status nvarchar(20), Error nvarchar(4000),
    CreatedBy nvarchar(100), CreatedOn datetime);

INSERT INTO SystemConfig (Name, Value, IsActive, CreatedBy, CreatedOn, ModifiedBy, ModifiedOn)
SELECT Name, Value, 1, 'VelveVio', GetDate(), 'VelveVio', GetDate() FROM (
SELECT 'AutoBackUp' AS Name, 'False' AS Value UNION ALL SELECT 'AutoBackUpDays', '7' UNION ALL SELECT 'AutoBackUpTime', ''
UNION ALL SELECT 'AutoBackUpLastRun', '' UNION ALL SELECT 'AutoBackUpFolder', ''
UNION ALL SELECT 'RunAsAccountType', '0' UNION ALL SELECT 'AppConcurrentThread', '6'
UNION ALL SELECT 'IsCheckforUpdateAuto', 'TRUE' UNION ALL SELECT 'lastTimeWhenChecked', ''
UNION ALL SELECT 'MailServer', '127.0.0.1' UNION ALL SELECT 'MailPort', '2525' UNION ALL SELECT 'MailUser', ''
UNION ALL SELECT 'MailPassword', '' UNION ALL SELECT 'MailUseDefaultCredentials', 'False' UNION ALL SELECT 'MailEnableSsl', 'False'
UNION ALL SELECT 'MailFrom', 'velvevio@localhost' UNION ALL SELECT 'MailTo', '' UNION ALL SELECT 'MailCC', '' UNION ALL SELECT 'MailBCC', ''
UNION ALL SELECT 'MailSuccessNotification', 'True' UNION ALL SELECT 'MailErrorNotification', 'True');
