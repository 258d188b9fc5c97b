#!/usr/bin/env bash
# SQL Server stand-in: starts Debian's PostgreSQL 15 in a folder of its own, on a Unix socket only,
# (re)creates the database "backend" and loads the stand-in's compat SQL, then the product's database from db/.
# Usage: bash stubs/sqlserver/start-db.sh [folder]   (default /tmp/backend-pg; the connection strings name it)
set -euo pipefail
shopt -s nullglob
export PGOPTIONS="-c client_min_messages=warning"
here=$(cd "$(dirname "$0")" && pwd)
top=$(cd "$here/../.." && pwd)
dir=${1:-/tmp/backend-pg}
bin=/usr/lib/postgresql/15/bin
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

mkdir -p "$dir"
[ "$(id -u)" = 0 ] && chown postgres: "$dir"
[ -f "$dir/data/PG_VERSION" ] || as_pg "$bin/initdb" -D "$dir/data" -U postgres -A trust -E UTF8 >/dev/null
if ! as_pg "$bin/pg_ctl" -D "$dir/data" status >/dev/null 2>&1; then
  as_pg "$bin/pg_ctl" -D "$dir/data" -l "$dir/server.log" -w \
    -o "-k $dir -c listen_addresses='' -c fsync=off" start >/dev/null
fi
psql=(psql -h "$dir" -U postgres -v ON_ERROR_STOP=1 -q)
"${psql[@]}" -d postgres -c "DROP DATABASE IF EXISTS backend2 WITH (FORCE)" -c "DROP DATABASE IF EXISTS backend WITH (FORCE)" -c "CREATE DATABASE backend"
"${psql[@]}" -d backend -f "$here/compat.sql"
for f in "$top"/db/*.sql; do "${psql[@]}" -d backend -f "$f"; done
# a second database of the same layout, for the calls that name another database in their connection string
"${psql[@]}" -d postgres -c "CREATE DATABASE backend2 TEMPLATE backend"
echo "SQL Server stand-in ready: Server=$dir;Database=backend;User ID=postgres"
