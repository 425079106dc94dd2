#!/usr/bin/env bash
# Installs what is missing from Debian's packages: Mono, the FastCGI host, nginx and MariaDB.
set -e
need=""
for p in mono-complete mono-fastcgi-server4 nginx-light mariadb-server; do
  dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
