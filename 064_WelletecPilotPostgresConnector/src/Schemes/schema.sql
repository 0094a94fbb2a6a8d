-- Full schema of a Pilot database, at version 20261026, the target of the last script in
-- PgDatabaseUpdater.UpdateScripts, so no update script runs against a freshly created database.
-- DatabaseSchemaCreator runs this text through string.Format with the owner role as {0}:
-- literal braces must be doubled.

CREATE SCHEMA dbp AUTHORIZATION "{0}";

-- Row 0 holds the database id (data), the session id, the schema version and the server version.
CREATE TABLE dbp.databaseid (
    id integer NOT NULL CONSTRAINT databaseid_pk PRIMARY KEY,
    data uuid NOT NULL,
    session_id uuid NULL,
    version integer NULL,
    server_version varchar NULL
);
-- The empty id is replaced with a new one on the server's first start.
INSERT INTO dbp.databaseid (id, data, version) VALUES (0, '00000000-0000-0000-0000-000000000000', 20261026);

CREATE TABLE dbp.metadata (
    id integer NOT NULL CONSTRAINT metadata_pk PRIMARY KEY,
    data bytea NOT NULL
);
-- Row 1 is the database's metadata (MetadataSelector reads only it): an empty protobuf message,
-- metadata version 0 with no types, states or scripts, until a configuration is loaded.
INSERT INTO dbp.metadata (id, data) VALUES (1, ''::bytea);

CREATE TABLE dbp.changesets (
    id bigint NOT NULL CONSTRAINT changesets_pk PRIMARY KEY,
    identity uuid NOT NULL,
    data bytea NOT NULL
);
CREATE INDEX idx_changesets_identity ON dbp.changesets (identity);

CREATE TABLE dbp.objects (
    id uuid NOT NULL CONSTRAINT objects_pk PRIMARY KEY,
    data bytea NOT NULL,
    last_change bigint NOT NULL DEFAULT 0
);
CREATE INDEX idx_objects_id_last_change ON dbp.objects (id, last_change);

CREATE TABLE dbp.interitable_access (
    object_id uuid NOT NULL CONSTRAINT interitable_access_pk PRIMARY KEY,
    access bytea NOT NULL
);

CREATE TABLE dbp.people (
    id integer NOT NULL CONSTRAINT people_pk PRIMARY KEY,
    login varchar NULL,
    password varchar NULL,
    data bytea NOT NULL,
    last_change bigint NULL
);
CREATE UNIQUE INDEX people_login_index ON dbp.people (login);
CREATE INDEX idx_people_lower_login ON dbp.people (lower(login));
CREATE INDEX idx_people_last_change ON dbp.people (last_change);

CREATE TABLE dbp.organisationunits (
    id integer NOT NULL CONSTRAINT organisationunits_pk PRIMARY KEY,
    data bytea NOT NULL,
    last_change bigint NULL
);
CREATE INDEX idx_organisationunits_last_change ON dbp.organisationunits (last_change);

-- Several notifications per person: id is the person id, not a key.
CREATE TABLE dbp.notifications (
    id integer NOT NULL,
    data bytea NOT NULL
);
CREATE INDEX idx_notifications_id ON dbp.notifications (id);

CREATE TABLE dbp.settings (
    "key" varchar NOT NULL CONSTRAINT settings_pk PRIMARY KEY,
    data bytea NULL
);

CREATE TABLE dbp.counters (
    "name" varchar NOT NULL CONSTRAINT counters_pk PRIMARY KEY,
    "data" bytea NOT NULL
);

CREATE TABLE dbp.rules (
    id uuid NOT NULL CONSTRAINT rules_pk PRIMARY KEY,
    description bytea NOT NULL
);

CREATE TABLE dbp.changeset_data (
    id uuid NOT NULL CONSTRAINT changeset_data_pk PRIMARY KEY,
    data bytea NOT NULL
);

CREATE TABLE dbp.rules_changeset_data (
    rule_id uuid NOT NULL,
    changeset_data_id uuid NOT NULL,
    CONSTRAINT rules_changeset_data_pk PRIMARY KEY (rule_id, changeset_data_id)
);
CREATE INDEX idx_rules_changeset_data_changeset_data_id ON dbp.rules_changeset_data (changeset_data_id);

CREATE TABLE dbp.faslist (
    fa_id uuid NOT NULL CONSTRAINT faslist_pk PRIMARY KEY,
    "name" varchar NULL,
    creation_date timestamptz NOT NULL,
    is_writable boolean NOT NULL
);

CREATE TABLE dbp.famediator (
    file_id uuid NOT NULL CONSTRAINT famediator_pk PRIMARY KEY,
    object_id uuid NOT NULL,
    fa_id uuid NOT NULL
);
CREATE INDEX ix_famediator_fa_id ON dbp.famediator (fa_id);

CREATE TABLE dbp.history_items (
    id uuid NOT NULL CONSTRAINT history_items_pk PRIMARY KEY,
    object_id uuid NOT NULL,
    reason varchar NULL,
    creator_id integer NOT NULL,
    created timestamptz NOT NULL,
    "object" bytea NOT NULL,
    due_to_person integer NULL
);
CREATE INDEX idx_history_items_object_id ON dbp.history_items (object_id);

CREATE TABLE dbp.subscriptions (
    obj_id uuid NOT NULL CONSTRAINT fk_subscriptions_obj_id REFERENCES dbp.objects(id),
    person_id integer NOT NULL CONSTRAINT fk_subscriptions_person_id REFERENCES dbp.people(id),
    CONSTRAINT subscriptions_pk PRIMARY KEY (obj_id, person_id)
);
CREATE INDEX idx_subscriptions_obj_id ON dbp.subscriptions (obj_id);
CREATE INDEX idx_subscriptions_person_id ON dbp.subscriptions (person_id);

CREATE TABLE dbp.external_tasks (
    id uuid NOT NULL CONSTRAINT external_tasks_pk PRIMARY KEY,
    object_id uuid NULL,
    project_id uuid NULL,
    source_id uuid NULL,
    "type" varchar NOT NULL,
    initiator_id integer NOT NULL CONSTRAINT fk_external_task_initiator REFERENCES dbp.people(id),
    date_created timestamptz NOT NULL,
    date_started timestamptz NULL,
    date_finished timestamptz NULL,
    "handler" varchar NULL,
    task_data bytea NULL,
    progress varchar NULL,
    additional varchar NULL,
    is_canceled boolean NOT NULL DEFAULT false,
    group_id uuid NULL
);
CREATE INDEX indx_external_tasks_type_initiator_date ON dbp.external_tasks ("type", initiator_id, date_created);
CREATE INDEX indx_external_tasks_initiator ON dbp.external_tasks (initiator_id, date_created);
CREATE INDEX indx_external_tasks_type ON dbp.external_tasks ("type", date_created);
CREATE INDEX indx_external_tasks_group_id ON dbp.external_tasks (group_id);
CREATE INDEX indx_external_tasks_date_created ON dbp.external_tasks (date_created);

-- The user actions journal; ids are given by the database.
CREATE TABLE dbp.user_actions (
    id bigint GENERATED ALWAYS AS IDENTITY CONSTRAINT user_actions_pk PRIMARY KEY,
    person_id integer NOT NULL,
    ip varchar NULL,
    server_date_time timestamptz NOT NULL,
    changeset_id uuid NULL,
    event_kind integer NOT NULL,
    object_id uuid NULL,
    object_type integer NULL,
    object_title varchar NULL,
    additional_info bytea NULL,
    error_string varchar NULL,
    plugin_additional bytea NULL
);
CREATE INDEX ix_user_actions_id_and_server_date_and_object_type_and_person ON dbp.user_actions USING btree (id DESC, server_date_time, object_type, person_id);

-- Chats and messages.
CREATE TABLE dbp.chats (
    id uuid NOT NULL CONSTRAINT chats_pk PRIMARY KEY,
    "name" varchar NULL,
    description varchar NULL,
    creator_id integer NOT NULL,
    "type" integer NOT NULL,
    creation_date_utc timestamptz NOT NULL
);
CREATE INDEX ix_chats_type ON dbp.chats ("type");

CREATE TABLE dbp.chat_members (
    chat_id uuid NOT NULL CONSTRAINT fk_chat_members_chat REFERENCES dbp.chats(id),
    person_id integer NOT NULL CONSTRAINT fk_chat_members_person REFERENCES dbp.people(id),
    is_admin boolean NOT NULL DEFAULT false,
    is_deleted boolean NOT NULL DEFAULT false,
    is_notifiable boolean NOT NULL DEFAULT true,
    date_updated timestamptz NOT NULL,
    is_viewer_only boolean NOT NULL DEFAULT false,
    CONSTRAINT chat_members_pk PRIMARY KEY (chat_id, person_id)
);
CREATE INDEX ix_chat_members_person_deleted_viewer ON dbp.chat_members (person_id, is_deleted, is_viewer_only);
CREATE INDEX ix_chat_members_chat_date ON dbp.chat_members (chat_id, date_updated);
CREATE INDEX indx_chat_members_person ON dbp.chat_members (person_id) WHERE is_deleted = false AND is_viewer_only IS DISTINCT FROM true;

CREATE TABLE dbp.messages (
    id uuid NOT NULL CONSTRAINT messages_pk PRIMARY KEY,
    data bytea NULL,
    creator_id integer NOT NULL,
    date_time_server_utc timestamptz NULL,
    date_time_local_utc timestamptz NOT NULL,
    chat_id uuid NOT NULL CONSTRAINT fk_messages_chat REFERENCES dbp.chats(id),
    related_message_id uuid NULL,
    "type" smallint NOT NULL,
    "sequence" bigint NULL
);
CREATE INDEX ix_messages_date_server ON dbp.messages (date_time_server_utc);
CREATE INDEX ix_messages_type ON dbp.messages ("type");
CREATE INDEX ix_messages_related_message_id ON dbp.messages (related_message_id);
CREATE INDEX ix_messages_sequence ON dbp.messages ("sequence");
CREATE INDEX indx_messages_chat_last_type ON dbp.messages (chat_id, date_time_server_utc DESC);

CREATE TABLE dbp.message_person (
    message_id uuid NOT NULL CONSTRAINT fk_message_person_message REFERENCES dbp.messages(id),
    person_id integer NOT NULL CONSTRAINT fk_message_person_person REFERENCES dbp.people(id),
    chat_id uuid NOT NULL CONSTRAINT fk_message_person_chat REFERENCES dbp.chats(id),
    mark_as_unread boolean NOT NULL DEFAULT false,
    "date" timestamptz NOT NULL,
    isSent boolean NOT NULL DEFAULT false,
    is_mention boolean NOT NULL DEFAULT false,
    CONSTRAINT message_person_pk PRIMARY KEY (message_id, person_id)
);
CREATE INDEX ix_message_person_chat_date ON dbp.message_person (chat_id, person_id, "date");
CREATE INDEX ix_message_person_person_date ON dbp.message_person (person_id, "date");
CREATE INDEX ix_message_person_person_isSent_date_mark ON dbp.message_person (person_id, isSent, "date", mark_as_unread);
CREATE INDEX indx_message_person_unread ON dbp.message_person (chat_id, person_id) WHERE mark_as_unread = true;

CREATE TABLE dbp.message_relations (
    object_id uuid NOT NULL,
    chat_id uuid NOT NULL CONSTRAINT fk_message_relations_chat REFERENCES dbp.chats(id),
    "type" smallint NOT NULL,
    message_id uuid NULL,
    is_deleted boolean NOT NULL DEFAULT false,
    CONSTRAINT message_relations_pk PRIMARY KEY (object_id, chat_id)
);
CREATE INDEX ix_message_relations_object_type ON dbp.message_relations (object_id, "type");
CREATE INDEX ix_message_relations_message_type ON dbp.message_relations (message_id, "type");

CREATE TABLE dbp.third_party_info (
    third_party_info varchar NOT NULL CONSTRAINT third_party_info_pk PRIMARY KEY,
    messageId uuid NOT NULL
);
