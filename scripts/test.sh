#!/usr/bin/env bash
# Starts the site and its stand-ins with scripts/start.sh (which installs what is missing, builds and
# creates the database), runs the tests against them, and stops what it started.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
log=/tmp/valravik-start.log
setsid bash "$root/scripts/start.sh" > "$log" 2>&1 &
started=$!
trap 'kill -- -$started 2>/dev/null || true' EXIT
until curl -sf -o /dev/null http://127.0.0.1:8080/ && curl -s -o /dev/null http://127.0.0.1:8090/; do
    kill -0 $started 2>/dev/null || { cat "$log"; echo "the site did not start"; exit 1; }
    sleep 2
done
dotnet test "$root/tests/ValraVik.Tests" --logger "console;verbosity=normal"
