#!/bin/bash
# Creates the role and the database of CYLEZO on the local PostgreSQL when they are missing
# (as the postgres superuser), then drops the database's objects and applies schema.sql and
# seed.sql as that role over TCP. Run as root or postgres; the server must be up.
set -euo pipefail
cd "$(dirname "$0")"

DB_NAME=${CYLEZO_DB_NAME:-cylezo}
DB_USER=${CYLEZO_DB_USER:-cylezo}
DB_PASSWORD=${CYLEZO_DB_PASSWORD:-cylezo}
DB_HOST=${CYLEZO_DB_HOST:-127.0.0.1}
DB_PORT=${CYLEZO_DB_PORT:-5432}

as_postgres() {
    if [ "$(id -un)" = postgres ]; then psql -X -q -v ON_ERROR_STOP=1 -p "$DB_PORT" "$@"
    else su postgres -c "psql -X -q -v ON_ERROR_STOP=1 -p $DB_PORT $(printf '%q ' "$@")"; fi
}

as_postgres -v user="$DB_USER" -v password="$DB_PASSWORD" -v db="$DB_NAME" <<'SQL'
select format('create role %I login password %L', :'user', :'password')
 where not exists (select 1 from pg_roles where rolname = :'user') \gexec
select format('create database %I owner %I encoding ''UTF8'' template template0', :'db', :'user')
 where not exists (select 1 from pg_database where datname = :'db') \gexec
SQL
as_postgres -d "$DB_NAME" -v user="$DB_USER" <<'SQL'
set client_min_messages = warning;
drop schema if exists public cascade;
create schema public authorization :"user";
SQL
PGPASSWORD="$DB_PASSWORD" psql -X -q -v ON_ERROR_STOP=1 -h "$DB_HOST" -p "$DB_PORT" -U "$DB_USER" -d "$DB_NAME" \
    -f schema.sql -f seed.sql
echo "database $DB_NAME ready on $DB_HOST:$DB_PORT"
