-- Schema of the configuration database, at settings version 10, the last script of
-- ConfigDatabaseUpdater.UpdateScripts, so no update script runs against a freshly created database.
-- DatabaseSchemaCreator runs this text through string.Format with the owner role as {0}:
-- literal braces must be doubled.

CREATE SCHEMA config AUTHORIZATION "{0}";

-- One row a SettingsKind: the configuration and the reservations, as XML text.
CREATE TABLE config.settings (
    id integer NOT NULL CONSTRAINT settings_pk PRIMARY KEY,
    data text NULL
);

CREATE TABLE config.licenses (
    id uuid NOT NULL CONSTRAINT licenses_pk PRIMARY KEY,
    description varchar NULL,
    data text NOT NULL
);

-- A single row; the server version is written on the server's first start.
CREATE TABLE config.versions (
    server_version varchar NULL,
    settings_version integer NULL
);
INSERT INTO config.versions (settings_version) VALUES (10);
