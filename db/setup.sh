#!/usr/bin/env bash
# Installs PostgreSQL from Debian's packages where it is missing, starts it, makes the role and
# database that stubs/MIVENIX names by default (qrcode) and loads db/schema.sql. A second run keeps
# the data.
set -euo pipefail
cd "$(dirname "$0")"
if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
version=$(pg_lsclusters -h | head -n 1 | cut -d' ' -f1)
pg_ctlcluster "$version" main status >/dev/null || pg_ctlcluster "$version" main start
sql() { runuser -u postgres -- psql -qtA -v ON_ERROR_STOP=1 -c "$1"; }
[ -n "$(sql "SELECT 1 FROM pg_roles WHERE rolname = 'qrcode'")" ] || sql "CREATE ROLE qrcode LOGIN PASSWORD 'qrcode'"
[ -n "$(sql "SELECT 1 FROM pg_database WHERE datname = 'qrcode'")" ] || sql "CREATE DATABASE qrcode OWNER qrcode"
PGPASSWORD=qrcode PGOPTIONS='--client-min-messages=warning' psql -q -v ON_ERROR_STOP=1 -h localhost -U qrcode -d qrcode -f schema.sql
