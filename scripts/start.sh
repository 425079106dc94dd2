#!/usr/bin/env bash
# Starts the program: MariaDB with schema and seed (scripts/db.sh), the web application built into Web/bin,
# fastcgi-mono-server4 on 127.0.0.1:9000 and nginx on http://127.0.0.1:8080/, which
# sends / to the application's virtual directory /Salary/ (the code builds links from Request.ApplicationPath).  Stop it with scripts/stop.sh.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
run="$root/.run"
export MONO_IOMAP=all
bash "$root/scripts/install.sh"
bash "$root/scripts/stop.sh" web
bash "$root/scripts/db.sh" start
dotnet build "$root/Web/Web.csproj" -v q -nologo
mkdir -p "$run/nginx"
sed "s#@ROOT@#$root#g; s#@RUN@#$run#g" "$root/scripts/nginx.conf" > "$run/nginx.conf"
nohup fastcgi-mono-server4 /applications=/Salary:"$root/Web" /socket=tcp:127.0.0.1:9000 > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx.conf"
for i in $(seq 120); do
  code=$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/Salary/Login.aspx || true)
  [ "$code" = 200 ] && { echo "started: http://127.0.0.1:8080/ (the application is in /Salary/)"; exit 0; }
  sleep 1
done
echo "the web application did not start" >&2; cat "$run/fastcgi.log" >&2; exit 1
