CREATE TABLE IF NOT EXISTS ConfigKeyVal (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    selection TEXT,
    key TEXT,
    value TEXT,
    usable INTEGER
);
INSERT INTO ConfigKeyVal (selection, key, value, usable) VALUES ('默认设置', 'MesEngine_Start', '1', 1);
INSERT INTO ConfigKeyVal (selection, key, value, usable) VALUES ('默认设置', 'MesLegalEventNames', 'MesScan;MesReport', 1);
