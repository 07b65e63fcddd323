#!/bin/bash
# Installs what is missing (as root), builds everything, starts the SQL Server stand-in and runs
# every test. Extra arguments go to xunit.console (for example: -class FrimsLib.Tests.GeoTests).
set -e
root="$(cd "$(dirname "$0")" && pwd)"
need=""
for p in mono-devel unixodbc unixodbc-dev odbc-postgresql libgdiplus postgresql gcc libc6-dev; do
    dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $need
fi
cd "$root"
dotnet build tests/FrimsLib.Tests -c Release -nologo -v q
dotnet build example -c Release -nologo -v q
bash stubs/sqlserver/start.sh
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# The runner works in the test assembly's folder: a copy in a temporary folder keeps the files the
# tests write out of the checkout.
work="$(mktemp -d)"
cp -r "$root/tests/FrimsLib.Tests/bin/Release/net48/." "$work"
cd "$work"
mono "$runner" FrimsLib.Tests.dll -noshadow "$@"
