#!/usr/bin/env bash
# The start command: builds the app, starts the server stand-in (stubs/Server) in the background, then the
# launcher (the Android system) with the settings that point the app at it. The text screen reads one command
# a line from standard input; `quit` ends it and the server with it.
set -e
cd "$(dirname "$0")/../.."
export APPCALATORI_SERVER="${APPCALATORI_SERVER:-http://127.0.0.1:5080;https://127.0.0.1:5443}"
export APPCALATORI_BT="${APPCALATORI_BT-ZEBRA ZQ520=AC:3F:A4:11:22:33}"
dotnet build stubs/Server -nologo -v q -clp:ErrorsOnly >&2
dotnet build stubs/Launcher -nologo -v q -clp:ErrorsOnly >&2
dotnet stubs/Server/bin/Debug/net10.0/Server.dll > /dev/null &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 50); do
    (exec 3<>/dev/tcp/127.0.0.1/"$(echo "$APPCALATORI_SERVER" | sed -E 's/.*:([0-9]+).*/\1/')") 2>/dev/null && break
    sleep 0.2
done
SSL_CERT_FILE="$PWD/stubs/Server/localhost.pem" dotnet stubs/Launcher/bin/Debug/net10.0/Launcher.dll
