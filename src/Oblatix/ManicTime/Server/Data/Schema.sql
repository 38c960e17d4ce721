CREATE TABLE IF NOT EXISTS AppSettings (
    Scope TEXT NOT NULL,
    Key TEXT NOT NULL,
    Value TEXT NOT NULL,
    PRIMARY KEY (Scope, Key)
);

CREATE TABLE IF NOT EXISTS ServerRoleUsers (
    Role TEXT NOT NULL,
    UserId INTEGER NOT NULL,
    PRIMARY KEY (Role, UserId)
);

CREATE TABLE IF NOT EXISTS Timelines (
    TimelineKey TEXT NOT NULL PRIMARY KEY,
    OwnerId INTEGER NOT NULL,
    GroupUserId INTEGER NOT NULL,
    SchemaName TEXT NOT NULL,
    DeviceName TEXT
);

CREATE TABLE IF NOT EXISTS Tags (
    TimelineKey TEXT NOT NULL,
    StartTime TEXT NOT NULL,
    EndTime TEXT NOT NULL,
    Tag TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS Users (
    UserId INTEGER PRIMARY KEY AUTOINCREMENT,
    UserType TEXT NOT NULL,
    UserKey TEXT NOT NULL,
    Username TEXT,
    DisplayName TEXT,
    Email TEXT,
    Password TEXT,
    Token TEXT,
    CookieSecret TEXT,
    LockSecret TEXT,
    PasswordResetSecret TEXT,
    PasswordResetDate TEXT,
    MailError TEXT,
    PrimaryTeamId INTEGER,
    State INTEGER NOT NULL,
    Deleted INTEGER NOT NULL,
    LastSeen TEXT
);

CREATE TABLE IF NOT EXISTS Teams (
    TeamId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS TeamMembers (
    TeamId INTEGER NOT NULL,
    UserId INTEGER NOT NULL,
    IsManager INTEGER NOT NULL,
    PRIMARY KEY (TeamId, UserId)
);
