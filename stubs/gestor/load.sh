#!/usr/bin/env bash
# STAND-IN loader for the back-office ("Gestor") database of another program, which can't be had.
# Starts PostgreSQL 15 when it is not running (installing it when missing), creates the login market/market
# and a fresh database gestor owned by it, then loads schema.sql and sample.sql as market.
# Connection: host 127.0.0.1, port 5432, database gestor, user market, password market. Safe to run again.
set -eu
here="$(cd "$(dirname "$0")" && pwd)"

if [ ! -x /usr/lib/postgresql/15/bin/postgres ]; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql
fi
# The server refuses to run as root: everything server-side goes through the postgres user.
as_pg() {
  if [ "$(id -un)" = postgres ]; then (cd /tmp && "$@"); elif [ "$(id -u)" = 0 ]; then (cd /tmp && runuser -u postgres -- "$@");
  else (cd /tmp && sudo -u postgres "$@"); fi
}
pg_lsclusters -h | grep -q '^15 \+main ' || as_pg pg_createcluster 15 main
pg_lsclusters -h | grep -q '^15 \+main .* online ' || as_pg pg_ctlcluster 15 main start

as_pg psql -q -v ON_ERROR_STOP=1 -d postgres <<'SQL'
select 'create role market' where not exists (select from pg_roles where rolname = 'market') \gexec
alter role market login createdb password 'market';
drop database if exists gestor with (force);
create database gestor owner market;
alter database gestor set datestyle = 'ISO, DMY';
SQL

PGPASSWORD=market psql -q -X -v ON_ERROR_STOP=1 -h 127.0.0.1 -p 5432 -U market -d gestor \
  -f "$here/schema.sql" -f "$here/sample.sql" >/dev/null
echo "gestor stand-in loaded (127.0.0.1:5432/gestor, user market)"
