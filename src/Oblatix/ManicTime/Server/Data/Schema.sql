CREATE TABLE IF NOT EXISTS AppSettings (
    Scope TEXT NOT NULL,
    Key TEXT NOT NULL,
    Value TEXT NOT NULL,
    PRIMARY KEY (Scope, Key)
);
