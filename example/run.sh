#!/bin/bash
# Runs FrimsLib's example against the SQL Server stand-in (as root, like test.sh):
#   bash example/run.sh <class> <method> [argument ...]
# builds the example when it is missing or older than the sources, starts the stand-in when it is
# not running, and runs the example under mono from a working folder outside the checkout.
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
exe="$root/example/bin/Release/net48/FrimsExample.exe"
if [ ! -f "$exe" ] || [ -n "$(find "$root/src" "$root/stubs" "$root/example" -name '*.cs' -newer "$exe" | head -n1)" ]; then
    out=$(dotnet build "$root/example" -c Release -nologo -v q 2>&1) || { echo "$out" >&2; exit 1; }
    touch "$exe"
fi
port=$(sed -n 's/^PORT=//p' "$root/stubs/sqlserver/start.sh")
pg_isready -q -h 127.0.0.1 -p "$port" || bash "$root/stubs/sqlserver/start.sh" >&2
work="${FRIMS_EXAMPLE_DIR:-/tmp/frims-example}"
mkdir -p "$work"
cd "$work"
exec mono "$exe" "$@"
