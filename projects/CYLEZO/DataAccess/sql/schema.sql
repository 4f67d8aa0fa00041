-- CYLEZO database schema (PostgreSQL 15). Applied to an empty database by create-db.sh.
-- Tables hold the entities of the data access (Entities/*.cs); the v_* views feed the read-only views
-- (Views/*.cs) that the named queries return. Column sizes of the text fields that the code
-- checks must match the lengths in the mappings (Mappings/*.hbm.xml).

create table dictionary (
    id_dictionary_type  integer not null,
    id_dictionary_value integer not null,
    dictionary_value    varchar(255),
    primary key (id_dictionary_type, id_dictionary_value)
);

create table organization (
    id                     serial primary key,
    name                   varchar(255) not null,
    uid                    varchar(100),
    is_owner               boolean not null default false,
    certificate            bytea,
    cert_for_encryption    bytea,
    id_key_usege           varchar(255),
    country                varchar(255),
    region                 varchar(255),
    town                   varchar(255),
    email                  varchar(255),
    transport_channel      varchar(255),
    comment                varchar(1000),
    date_and_time_creation timestamp
);

create table user_role (
    id       serial primary key,
    name     varchar(255) not null,
    id_group integer not null default 0
);

create table employee (
    id              serial primary key,
    id_organization integer not null references organization (id),
    id_user_role    integer references user_role (id),
    name            varchar(255) not null,
    post            varchar(255),
    departament     varchar(255),
    comment         varchar(1000),
    certificate     bytea,
    id_key_usege    varchar(255),
    is_blocked      boolean not null default false
);
create index ix_employee_key on employee (id_key_usege);

create table owner_document_type (
    id                     serial primary key,
    name                   varchar(255) not null,
    user_document_type_oid varchar(255),
    is_parallel            boolean not null default false,
    strict_sign_check      boolean not null default false,
    auto_sending           boolean not null default false,
    auto_processing        boolean not null default false,
    use_outer_processor    boolean not null default false,
    in_directory_path      varchar(1000),
    out_directory_path     varchar(1000),
    start_file_name        varchar(255),
    finish_file_name       varchar(255),
    result_file_name       varchar(255),
    document_uploading     boolean not null default false,
    doc_uploading_path     varchar(1000)
);

-- Document types allowed to a role.
create table role_document_type (
    id                     serial primary key,
    id_user_role           integer not null references user_role (id) on delete cascade,
    id_owner_document_type integer not null references owner_document_type (id) on delete cascade,
    unique (id_user_role, id_owner_document_type)
);

-- Signing order of a document type.
create table owner_signer (
    id                     serial primary key,
    id_owner_document_type integer not null references owner_document_type (id),
    id_user_role           integer not null references user_role (id),
    role_number            integer not null,
    is_haved_stamp         boolean not null default false
);

create table document_card (
    id                 serial primary key,
    number_document    varchar(100) not null,
    date_created       timestamp not null,
    id_owner_document  integer references organization (id),
    id_target_document integer references organization (id),
    id_type_document   integer references owner_document_type (id),
    creator            boolean not null default false,
    comment            varchar(1000),
    report             bytea,
    ticket             bytea
);
create index ix_document_card_number on document_card (number_document);

create table document_file (
    id               serial primary key,
    id_document_card integer not null unique references document_card (id),
    name_file        varchar(255),
    length           integer not null default 0,
    file_path        varchar(1000),
    file_body        bytea,
    hash             varchar(255)
);

create table document_status (
    id                         serial primary key,
    id_document_card           integer not null references document_card (id),
    document_status            integer not null,
    date_created               timestamp,
    uid_organization_initiator varchar(100),
    name_employee_initiator    varchar(255),
    description_of_status      varchar(1000)
);
create index ix_document_status_card on document_status (id_document_card);

-- Current transport status of a card (one row a card) and its history.
create table transport_status (
    id               serial primary key,
    id_document_card integer not null unique references document_card (id),
    transport_status integer not null,
    comment          varchar(2000),
    date_created     timestamp
);

create table transport_status_history (
    id               serial primary key,
    id_document_card integer not null references document_card (id),
    transport_status integer not null,
    comment          varchar(2000),
    date_created     timestamp
);
create index ix_transport_status_history_card on transport_status_history (id_document_card);

create table document_signature (
    id                           serial primary key,
    id_document_card             integer not null references document_card (id),
    signature                    bytea,
    certificate_owners_signature bytea,
    key_identifier               varchar(255),
    id_user_role                 integer not null default 0,
    is_stamp                     boolean not null default false,
    is_owner                     boolean not null default false,
    is_for_report                boolean not null default false,
    date_created                 timestamp
);
create index ix_document_signature_card on document_signature (id_document_card);

create table log_magazine (
    id             serial primary key,
    date_and_time  timestamp not null,
    id_user        integer not null default 0,
    type_log       integer not null default 0,
    text           varchar(500),
    detail_message text,
    crc            varchar(255)
);

create view v_employee as
select e.id, e.id_organization, e.id_user_role, e.name, e.post, e.departament, e.comment,
       e.certificate, e.id_key_usege, e.is_blocked,
       r.name as role_name, coalesce(r.id_group, 0) as id_group
from employee e
left join user_role r on r.id = e.id_user_role;

create view v_role_document_type as
select l.id, l.id_user_role, l.id_owner_document_type, t.name as doc_type_name,
       t.user_document_type_oid as doc_type_oid
from role_document_type l
join owner_document_type t on t.id = l.id_owner_document_type;

create view v_owner_signer as
select s.id, s.id_owner_document_type, s.id_user_role, s.role_number, s.is_haved_stamp,
       r.name as user_role_name
from owner_signer s
left join user_role r on r.id = s.id_user_role;

-- A card with its newest document status, its current transport status and the names of the
-- target organization and of the document type.
create view v_document_card as
select c.id, c.number_document, c.date_created, c.id_owner_document, c.id_target_document,
       c.id_type_document, c.creator, c.comment, c.report, c.ticket,
       coalesce((select s.document_status from document_status s
                 where s.id_document_card = c.id order by s.id desc limit 1), 0) as status_document,
       coalesce(ts.transport_status, 0) as transport_status,
       o.name as target_name, t.name as type_document_name
from document_card c
left join transport_status ts on ts.id_document_card = c.id
left join organization o on o.id = c.id_target_document
left join owner_document_type t on t.id = c.id_type_document;

create view v_log_magazine as
select l.id, l.date_and_time, l.type_log, l.text, l.detail_message, e.name as user_name
from log_magazine l
left join employee e on e.id = l.id_user;
