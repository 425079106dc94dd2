#!/usr/bin/env bash
# Starts MariaDB (no systemd) on 127.0.0.1:3306 with the settings the program needs,
# and (re)creates the database "salary" from db/*.sql.  Usage: scripts/db.sh [start|load|stop]
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
run="$root/.run"
data="$run/mysql"
sock="$run/mysqld.sock"
mkdir -p "$run"
start() {
  if mariadb-admin --socket="$sock" -uroot ping >/dev/null 2>&1; then return; fi
  if [ ! -d "$data/mysql" ]; then
    mariadb-install-db --no-defaults --datadir="$data" --user=root --auth-root-authentication-method=socket >/dev/null
  fi
  mariadbd --no-defaults --datadir="$data" --socket="$sock" --pid-file="$run/mysqld.pid" \
    --bind-address=127.0.0.1 --port=3306 --user=root --skip-log-error \
    --lower-case-table-names=1 --sql-mode='MSSQL,NO_BACKSLASH_ESCAPES' \
    --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
    --default-storage-engine=InnoDB > "$run/mysqld.log" 2>&1 &
  for i in $(seq 60); do
    mariadb-admin --socket="$sock" -uroot ping >/dev/null 2>&1 && return
    sleep 1
  done
  echo "MariaDB did not start" >&2; cat "$run/mysqld.log" >&2; exit 1
}
load() {
  mariadb --socket="$sock" -uroot <<SQL
DROP DATABASE IF EXISTS salary;
CREATE DATABASE salary CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'salary'@'127.0.0.1' IDENTIFIED BY 'salary';
GRANT ALL ON salary.* TO 'salary'@'127.0.0.1';
SQL
  for f in "$root"/db/*.sql; do
    mariadb --socket="$sock" -uroot --default-character-set=utf8mb4 salary < "$f"
  done
}
stop() {
  mariadb-admin --socket="$sock" -uroot shutdown >/dev/null 2>&1 || true
}
case "${1:-start}" in
  start) start; load ;;
  load) load ;;
  stop) stop ;;
esac
