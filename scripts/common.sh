# Sourced by test.sh and start.sh: installs what is missing, builds, starts a private PostgreSQL cluster,
# the mail sink (aiosmtpd) and the hosts stand-in, and stops all of it again on exit.
cd "$(dirname "${BASH_SOURCE[0]}")/.."
PGBIN=/usr/lib/postgresql/15/bin
PGPORT_PAYLINK=${PGPORT_PAYLINK:-5433}
WEBHOST_PORT=${WEBHOST_PORT:-8080}
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
export PAYLINK_DB="Host=127.0.0.1;Port=$PGPORT_PAYLINK;Database=paylink;Username=postgres"
export PAYLINK_URL="http://127.0.0.1:$WEBHOST_PORT/"
PIDS=()
TMP=

cleanup() {
  set +e
  for ((i = ${#PIDS[@]} - 1; i >= 0; i--)); do
    kill "${PIDS[i]}" 2>/dev/null && wait "${PIDS[i]}" 2>/dev/null
  done
  if [ -n "$TMP" ] && [ -f "$TMP/pg/postmaster.pid" ]; then
    runuser -u postgres -- "$PGBIN/pg_ctl" -D "$TMP/pg" -m fast -w stop >/dev/null
  fi
  [ -n "$TMP" ] && rm -rf "$TMP"
}
trap cleanup EXIT
trap 'exit 130' INT
trap 'exit 143' TERM

# wait_port PORT SECONDS [PID]: true once 127.0.0.1:PORT accepts connections; false on timeout or if PID dies.
wait_port() {
  for ((t = 0; t < $2 * 2; t++)); do
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
    [ -n "${3:-}" ] && ! kill -0 "$3" 2>/dev/null && return 1
    sleep 0.5
  done
  return 1
}

missing=()
command -v mono >/dev/null || missing+=(mono-complete)
[ -x "$PGBIN/initdb" ] || missing+=(postgresql)
/usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null || missing+=(python3-aiosmtpd)
if ((${#missing[@]})); then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}"
fi

[ -d stubs/WebMatrix.WebData ] && dotnet build -c Debug stubs/WebMatrix.WebData
dotnet build -c Debug src/PayLinkManagement.csproj
dotnet build -c Debug stubs/WebHost/WebHost.csproj
[ -f stubs/Hosts/Hosts.csproj ] && dotnet build -c Debug stubs/Hosts/Hosts.csproj

TMP=$(mktemp -d /tmp/paylink.XXXXXX)
chown postgres "$TMP"
runuser -u postgres -- "$PGBIN/initdb" -D "$TMP/pg" -A trust -U postgres >/dev/null
runuser -u postgres -- "$PGBIN/pg_ctl" -D "$TMP/pg" -l "$TMP/pg.log" -w \
  -o "-h 127.0.0.1 -p $PGPORT_PAYLINK -k $TMP" start >/dev/null || { cat "$TMP/pg.log"; exit 1; }
PSQL=("$PGBIN/psql" -q -h 127.0.0.1 -p "$PGPORT_PAYLINK" -U postgres -v ON_ERROR_STOP=1)
"${PSQL[@]}" -d postgres -c 'CREATE DATABASE paylink'
"${PSQL[@]}" -d paylink -f db/schema.sql >/dev/null
"${PSQL[@]}" -d paylink -f db/seed.sql >/dev/null

export MAILDIR_PAYLINK="$TMP/mail"
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$MAILDIR_PAYLINK" >"$TMP/smtp.log" 2>&1 &
PIDS+=($!)
wait_port 2525 30 $! || { cat "$TMP/smtp.log"; exit 1; }

if [ -f stubs/Hosts/Hosts.csproj ]; then
  hosts_exe=$(ls stubs/Hosts/bin/Debug/*/Hosts.exe | head -n 1)
  mono "$hosts_exe" >"$TMP/hosts.log" 2>&1 &
  PIDS+=($!)
  wait_port 8090 60 $! || { cat "$TMP/hosts.log"; exit 1; }
fi
