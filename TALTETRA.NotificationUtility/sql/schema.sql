-- The tables NotificationServerService reads and writes. Schemas Notifications and dbo are databases.
CREATE TABLE IF NOT EXISTS Notifications.Notification (
    NotificationId INT AUTO_INCREMENT PRIMARY KEY,
    NotificationTypeId INT NOT NULL,
    Title VARCHAR(500),
    Message TEXT,
    Item VARCHAR(500),
    ItemId INT,
    ItemTypeId INT,
    Date DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    CreatedDate DATETIME,
    CreatedBy INT
);

CREATE TABLE IF NOT EXISTS Notifications.UserNotification (
    UserNotificationId INT AUTO_INCREMENT PRIMARY KEY,
    UserId INT NOT NULL,
    NotificationId INT NOT NULL,
    NotificationMediumId INT,
    CreatedDate DATETIME,
    IsViewed BOOLEAN NOT NULL DEFAULT 0,
    ViewedDate DATETIME
);

CREATE TABLE IF NOT EXISTS Notifications.ClientContactNotification (
    ClientContactNotificationId INT AUTO_INCREMENT PRIMARY KEY,
    ClientContactId INT NOT NULL,
    NotificationId INT NOT NULL,
    NotificationMediumId INT NOT NULL DEFAULT 4,
    CreatedDate DATETIME,
    IsViewed BOOLEAN NOT NULL DEFAULT 0,
    ViewedDate DATETIME
);

CREATE TABLE IF NOT EXISTS Notifications.Channel (
    NotificationChannelId INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(200) NOT NULL,
    OperationTeamId INT,
    ClientId INT,
    RobotId INT,
    CreatedDate DATETIME NOT NULL,
    CreatedBy INT NOT NULL,
    ModifiedDate DATETIME,
    ModifiedBy INT
);

CREATE TABLE IF NOT EXISTS Notifications.ChannelUser (
    NotificationChannelId INT NOT NULL,
    UserId INT NOT NULL
);

-- ChannelTypeId holds the notification type id that sends to the channel.
CREATE TABLE IF NOT EXISTS Notifications.ChannelType (
    ChannelTypeId INT NOT NULL,
    ChannelId INT NOT NULL
);

CREATE TABLE IF NOT EXISTS Notifications.Preference (
    PreferenceId INT AUTO_INCREMENT PRIMARY KEY,
    UserId INT NOT NULL,
    NotificationMediumId INT NOT NULL,
    SendSunday BOOLEAN NOT NULL,
    SendMonday BOOLEAN NOT NULL,
    SendTuesday BOOLEAN NOT NULL,
    SendWednesday BOOLEAN NOT NULL,
    SendThursday BOOLEAN NOT NULL,
    SendFriday BOOLEAN NOT NULL,
    SendSaturday BOOLEAN NOT NULL,
    AvailabilityStartTime TIME NOT NULL,
    AvailabilityEndTime TIME NOT NULL
);

CREATE TABLE IF NOT EXISTS Notifications.NotificationReceipt (
    NotificationReceiptId INT AUTO_INCREMENT PRIMARY KEY,
    NotificationType VARCHAR(200),
    Message TEXT,
    Targets TEXT,
    ItemType VARCHAR(200),
    ItemID VARCHAR(200)
);

CREATE TABLE IF NOT EXISTS Notifications.Type (
    NotificationTypeId INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(200) NOT NULL
);

CREATE TABLE IF NOT EXISTS dbo.Users (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    EmailAddress VARCHAR(320),
    CellPhone VARCHAR(50),
    IsWithTALTETRA BOOLEAN NOT NULL DEFAULT 1
);
