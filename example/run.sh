#!/usr/bin/env bash
# Starts the game server stand-in on a free port, runs the start (example/) against it, stops the server.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build -v q -nologo stubs/ParseServer/ParseServer.csproj >/dev/null
dotnet build -v q -nologo example/Example.csproj >/dev/null
port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1",0)); print(s.getsockname()[1])')
dotnet stubs/ParseServer/bin/Debug/net10.0/ParseServer.dll "$port" > /tmp/parse-server-$port.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 50); do grep -q listening /tmp/parse-server-$port.log 2>/dev/null && break; sleep 0.1; done
GAME_SERVER_URL="http://127.0.0.1:$port" GAME_SONGS_URL="http://127.0.0.1:$port/files/" GAME_PERSISTENT_DATA_PATH="${GAME_PERSISTENT_DATA_PATH:-$HOME/.musicgame-example}" \
  dotnet example/bin/Debug/net10.0/Example.dll
