#!/usr/bin/env bash
# Builds everything, starts the database and the stand-ins, and serves web/ until stopped (Ctrl-C).
set -euo pipefail
source "$(dirname "$0")/common.sh"

echo "Database: $PAYLINK_DB; mail: $MAILDIR_PAYLINK; Ctrl-C stops."
MONO_IOMAP=all mono web/bin/WebHost.exe --port "$WEBHOST_PORT" --root "$PWD/web" &
PIDS+=($!)
wait $!
