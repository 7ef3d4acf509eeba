-- The schema of app.db, the program's own database (DbHelper.AppDb.Init writes the embedded SelreRia.Db.app.db made
-- from it on a first run). Tables as the entities of Db/Entities map them; keys are INTEGER PRIMARY KEY so SQLite
-- numbers new rows. Rebuild app.db after a change: sqlite3 app.db < app.sql (or Python's sqlite3 module).

-- AppDataEntity: the program's settings and state (ACTIVE_USER, SEND_CRASH_REPORTS, SETTINGS_UI_CULTURE...)
CREATE TABLE APP_DATA (
    PK INTEGER PRIMARY KEY,
    "KEY" TEXT NOT NULL UNIQUE,
    VALUE TEXT
);

-- AppUserEntity: the users that signed in on this machine
CREATE TABLE USERS (
    PK INTEGER PRIMARY KEY,
    UID TEXT NOT NULL UNIQUE,
    USERNAME TEXT,
    EMAIL TEXT,
    F_NAME TEXT,
    L_NAME TEXT,
    LAST_USED DATETIME NOT NULL
);

-- AppUserDataEntity: each user's tokens, data folder, sources, versions
CREATE TABLE USER_DATA (
    PK INTEGER PRIMARY KEY,
    "User" VARCHAR(100) NOT NULL,
    "KEY" TEXT NOT NULL,
    VALUE TEXT,
    UNIQUE ("User", "KEY")
);

-- FavoriteContactEntity: the favourite contacts kept across a logout (AppUserPreference)
CREATE TABLE FAVORITE_CONTACT (
    Contact TEXT PRIMARY KEY NOT NULL
);

-- RecentContactEntity: the recently visited contacts kept across a logout (AppUserPreference)
CREATE TABLE RECENT_CONTACT (
    Contact TEXT PRIMARY KEY NOT NULL,
    VisitedAt INTEGER NOT NULL
);
