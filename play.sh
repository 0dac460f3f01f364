#!/usr/bin/env bash
# Starts the leaderboard stand-in on 127.0.0.1 and the example host pointed at it; the host reads
# commands from standard input, typed or piped.
set -e
cd "$(dirname "$0")"
dotnet build example -v q -nologo < /dev/null > /dev/null
dotnet build stubs/Leaderboard -v q -nologo < /dev/null > /dev/null
port=${LEADERBOARD_PORT:-5080}
dotnet stubs/Leaderboard/bin/Debug/net10.0/Leaderboard.dll "$port" > /dev/null &
trap "kill $!" EXIT
sleep 1
LEADERBOARD_URL=http://127.0.0.1:$port dotnet example/bin/Debug/net10.0/Example.dll
