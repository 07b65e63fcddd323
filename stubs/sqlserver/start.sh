#!/bin/bash
# Stand-in for the SQL Server and AS400 (iSeries) database servers: builds the ODBC driver,
# registers it in /etc/odbcinst.ini as "SQL Server" and "iSeries Access ODBC DRIVER", and starts
# a local PostgreSQL 15 cluster with the databases brims, minoviomobile and as400.
# Run as root; safe to run again.
set -euo pipefail

HERE=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
ROOT=$(cd "$HERE/../.." && pwd)
BASE=/var/lib/frims-sqlserver
PGDATA=$BASE/pgdata
PORT=55433
PGBIN=/usr/lib/postgresql/15/bin
SO=$BASE/frims-sqlserver.so

# the driver, linked against psqlodbc
PSQLODBC=$(dpkg -L odbc-postgresql 2>/dev/null | grep '/psqlodbcw\.so$' | head -n1 || true)
[ -n "$PSQLODBC" ] || PSQLODBC=$(ls /usr/lib/*/odbc/psqlodbcw.so /usr/lib/odbc/psqlodbcw.so 2>/dev/null | head -n1)
[ -n "$PSQLODBC" ] || { echo "psqlodbcw.so not found (install odbc-postgresql)" >&2; exit 1; }
ODBCDIR=$(dirname "$PSQLODBC")
mkdir -p "$BASE"
chmod 755 "$BASE"
cd "$BASE"
gcc -shared -fPIC -O2 -o "$SO.tmp" "$HERE/driver.c" -DPSQLODBC="\"$PSQLODBC\"" \
    -L"$ODBCDIR" -Wl,--no-as-needed -l:psqlodbcw.so -Wl,--as-needed -Wl,-rpath,"$ODBCDIR" -lodbcinst -ldl
mv -f "$SO.tmp" "$SO"

# the two driver sections, replacing any earlier ones
INI=/etc/odbcinst.ini
touch "$INI"
awk '/^\[/ { skip = ($0 == "[SQL Server]" || $0 == "[iSeries Access ODBC DRIVER]") } !skip' \
    "$INI" > "$INI.tmp"
for name in "SQL Server" "iSeries Access ODBC DRIVER"; do
    printf '[%s]\nDescription=Stand-in: local PostgreSQL\nDriver=%s\nServername=127.0.0.1\nPort=%s\nUsername=postgres\n\n' \
        "$name" "$SO" "$PORT" >> "$INI.tmp"
done
mv -f "$INI.tmp" "$INI"

# the cluster
as_pg() { runuser -u postgres -- "$@"; }
if [ ! -f "$PGDATA/PG_VERSION" ]; then
    mkdir -p "$PGDATA"
    chown postgres:postgres "$PGDATA"
    as_pg "$PGBIN/initdb" -D "$PGDATA" -U postgres -A trust -E UTF8 --locale=C.UTF-8 >/dev/null
    printf "listen_addresses = '127.0.0.1'\nport = %s\nunix_socket_directories = ''\n" "$PORT" \
        >> "$PGDATA/postgresql.conf"
fi
if ! as_pg "$PGBIN/pg_ctl" -D "$PGDATA" status >/dev/null 2>&1; then
    touch "$BASE/postgres.log"
    chown postgres:postgres "$BASE/postgres.log"
    as_pg "$PGBIN/pg_ctl" -D "$PGDATA" -l "$BASE/postgres.log" -w start >/dev/null
fi

export PGOPTIONS='-c client_min_messages=warning'
q() { local db=$1; shift; "$PGBIN/psql" -h 127.0.0.1 -p "$PORT" -U postgres -d "$db" -v ON_ERROR_STOP=1 -qAt "$@"; }
shopt -s nullglob nocaseglob
for db in brims minoviomobile as400; do
    if [ -z "$(q postgres -c "SELECT 1 FROM pg_database WHERE datname = '$db'")" ]; then
        q postgres -c "CREATE DATABASE $db"
    fi
    q "$db" -c "CREATE SCHEMA IF NOT EXISTS dbo" -c "ALTER DATABASE $db SET search_path = dbo"
    if [ "$db" = as400 ]; then
        q "$db" -c "CREATE SCHEMA IF NOT EXISTS prodctlibr" -c "CREATE SCHEMA IF NOT EXISTS frims"
    fi
    for f in "$HERE/compat.sql" "$ROOT/db/$db.sql" "$ROOT"/stubs/*/"$db.sql"; do
        if [ -f "$f" ]; then q "$db" -f "$f"; fi
    done
done
echo "SQL Server stand-in on 127.0.0.1:$PORT"
