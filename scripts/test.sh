#!/usr/bin/env bash
# Installs what is missing, starts the program (database reloaded from db/*.sql, web application on
# 127.0.0.1:8080), builds everything and runs all tests; ends with the line "N passed, N failed".
set -o pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
export MONO_IOMAP=all
bash "$root/scripts/start.sh" || exit 1
log="$root/.run/test.log"
dotnet test "$root/Salary.sln" -m:1 -nologo 2>&1 | tee "$log"
rc=$?
passed=$(grep -oE 'Passed: +[0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
failed=$(grep -oE 'Failed: +[0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
echo "$passed passed, $failed failed"
[ "$rc" = 0 ] && [ "$failed" = 0 ] && [ "$passed" -gt 0 ]
