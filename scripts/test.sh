#!/usr/bin/env bash
# Builds everything, starts the database and the stand-ins, serves web/ and runs every test.
set -euo pipefail
source "$(dirname "$0")/common.sh"

MONO_IOMAP=all mono web/bin/WebHost.exe --port "$WEBHOST_PORT" --root "$PWD/web" >"$TMP/webhost.log" 2>&1 &
PIDS+=($!)
wait_port "$WEBHOST_PORT" 60 $! || { echo "web host did not start:"; cat "$TMP/webhost.log"; exit 1; }

status=0
dotnet test tests/PayLinkManagement.Tests/PayLinkManagement.Tests.csproj | tee "$TMP/test.out" || status=$?
summary=$(grep -E 'Failed: +[0-9]+, Passed: +[0-9]+' "$TMP/test.out" | tail -n 1 || true)
[ -n "$summary" ] && echo "$summary" | sed -E 's/.*Failed: +([0-9]+), Passed: +([0-9]+).*/\2 passed, \1 failed/'
if [ "$status" -ne 0 ]; then
  echo "---- tail of the web host log ----"
  tail -n 100 "$TMP/webhost.log"
  exit 1
fi
