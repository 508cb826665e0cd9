#!/usr/bin/env bash
# Builds everything, starts the venue stand-in on 127.0.0.1 (port GALDALIN_VENUE_PORT, default
# 18480), runs the example against it with the signal given as arguments, then stops the stand-in.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Galdalin.sln -v q -nologo > /dev/null
port=${GALDALIN_VENUE_PORT:-18480}
mono stubs/PerpsVenue/bin/Debug/net48/PerpsVenue.exe "$port" example-key &
venue=$!
trap 'kill $venue' EXIT
for _ in $(seq 50); do (exec 3<> "/dev/tcp/127.0.0.1/$port") 2> /dev/null && break; sleep 0.2; done
GALDALIN_PERPS_BASE="http://127.0.0.1:$port/v1" mono example/bin/Debug/net48/Example.exe "$@"
