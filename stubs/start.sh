#!/usr/bin/env bash
# Starts the FieldSync API stand-in on 127.0.0.1 and the app on the phone stand-in pointed at it;
# the server stops when the app quits. The phone reads the user's input from standard input.
# Both keep their data in one folder (MIBETEC_DATA, by default ~/.mibeTec) across restarts.
set -euo pipefail
cd "$(dirname "$0")/.."
port="${FIELDSYNC_PORT:-5080}"
data="${MIBETEC_DATA:-$HOME/.mibeTec}"
mkdir -p "$data"
dotnet build stubs/FieldSyncApi -nologo -v q >&2
dotnet build stubs/Phone -nologo -v q >&2
FIELDSYNC_DATA="$data" dotnet stubs/FieldSyncApi/bin/Debug/net10.0/FieldSyncApi.dll --urls "http://127.0.0.1:$port" >&2 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
MIBETEC_DATA="$data" FIELDSYNC_API_URL="http://127.0.0.1:$port" dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll
