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
