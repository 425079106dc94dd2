#!/usr/bin/env bash
# Stops the program (nginx, the FastCGI host and MariaDB); "stop.sh web" leaves MariaDB running.
root=$(cd "$(dirname "$0")/.." && pwd)
run="$root/.run"
[ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null
[ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null
rm -f "$run/nginx.pid" "$run/fastcgi.pid"
[ "$1" = web ] || bash "$root/scripts/db.sh" stop
exit 0
