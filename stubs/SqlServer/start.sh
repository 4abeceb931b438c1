#!/bin/bash
# Stand-in for Microsoft SQL Server: starts our own PostgreSQL cluster and the TDS listener on 127.0.0.1:14330.
# Usage: start.sh [--reset]   (run as root; safe to run again; --reset drops and re-creates the database)
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
dbdir="$(cd "$here/../../004_velbeVoDal/db" 2>/dev/null && pwd || echo "$here/../../004_velbeVoDal/db")"
base=/var/tmp/velbevo
pgdata="${VELBEVO_PGDATA:-$base/pgdata}"
pgbin=/usr/lib/postgresql/15/bin
pgport=15432
port=14330
db=velbevo
psql() { command psql -h 127.0.0.1 -p "$pgport" -U postgres -v ON_ERROR_STOP=1 -q "$@"; }
answers() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

mkdir -p "$base"
if [ ! -s "$pgdata/PG_VERSION" ]; then
  mkdir -p "$pgdata"
  chown postgres:postgres "$pgdata"
  chmod 700 "$pgdata"
  runuser -u postgres -- "$pgbin/initdb" -D "$pgdata" -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 >/dev/null
  printf "listen_addresses = '127.0.0.1'\nport = %s\nunix_socket_directories = ''\n" "$pgport" >> "$pgdata/postgresql.conf"
fi
if ! answers "$pgport"; then
  touch "$base/postgres.log" && chown postgres "$base/postgres.log"
  runuser -u postgres -- "$pgbin/pg_ctl" -D "$pgdata" -l "$base/postgres.log" -w start >/dev/null
fi

if [ "${1:-}" = "--reset" ]; then
  psql -d postgres -c "DROP DATABASE IF EXISTS $db WITH (FORCE)"
fi
if [ -z "$(psql -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$db'")" ]; then
  psql -d postgres -c "CREATE DATABASE $db"
  for f in "$dbdir"/*.sql; do
    [ -e "$f" ] || continue
    if ! psql -d "$db" -f "$f" >/dev/null; then
      echo "start.sh: $f failed; dropping database $db" >&2
      psql -d postgres -c "DROP DATABASE $db WITH (FORCE)"
      exit 1
    fi
  done
fi

if ! answers "$port"; then
  out="$here/bin/Release/app"
  dotnet build "$here/SqlServer.csproj" -c Release -o "$out" -nologo -v q >"$base/sqlserver-build.log" 2>&1 \
    || { cat "$base/sqlserver-build.log" >&2; exit 1; }
  setsid nohup dotnet "$out/SqlServerStandIn.dll" "$port" \
    "Host=127.0.0.1;Port=$pgport;Username=postgres;Database=$db;Pooling=false" "$dbdir" >>"$base/sqlserver.log" 2>&1 < /dev/null &
  for _ in $(seq 1 60); do answers "$port" && break; sleep 0.5; done
  answers "$port" || { echo "start.sh: the SQL Server stand-in did not start; see $base/sqlserver.log" >&2; exit 1; }
fi
echo "SQL Server stand-in on 127.0.0.1:$port (PostgreSQL on 127.0.0.1:$pgport, database $db)"
