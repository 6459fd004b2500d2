#!/usr/bin/env bash
# Builds everything, starts the database and the stand-ins, serves web/ and runs every test.
set -euo pipefail
source "$(dirname "$0")/common.sh"

MONO_IOMAP=all mono web/bin/WebHost.exe --port "$WEBHOST_PORT" --root "$PWD/web" >"$TMP/webhost.log" 2>&1 &
PIDS+=($!)
wait_port "$WEBHOST_PORT" 60 $! || { echo "web host did not start:"; cat "$TMP/webhost.log"; exit 1; }

if ! dotnet test tests/PayLinkManagement.Tests/PayLinkManagement.Tests.csproj; then
  echo "---- tail of the web host log ----"
  tail -n 100 "$TMP/webhost.log"
  exit 1
fi
