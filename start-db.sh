#!/usr/bin/env bash
# Starts the private MariaDB server of this project on 127.0.0.1:3306 (data in .mariadb/, started
# with --lower-case-table-names=1 because the raw SQL mixes the case of table names, and utf8mb4), applies
# src/schema.sql and makes the user that appsettings.json names. Safe to run again.
set -euo pipefail
cd "$(dirname "$0")"
data="$PWD/.mariadb"
sock="$data/mysqld.sock"
if ! mariadb-admin --no-defaults --socket="$sock" -u root ping >/dev/null 2>&1; then
    if [ ! -d "$data/db/mysql" ]; then
        mkdir -p "$data"
        mariadb-install-db --no-defaults --user=root --datadir="$data/db" --auth-root-authentication-method=normal >"$data/install.log"
    fi
    nohup mariadbd --no-defaults --user=root --datadir="$data/db" --socket="$sock" --pid-file="$data/mysqld.pid" \
        --bind-address=127.0.0.1 --port=3306 --lower-case-table-names=1 \
        --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci --log-error="$data/error.log" >/dev/null 2>&1 &
    for _ in $(seq 60); do
        mariadb-admin --no-defaults --socket="$sock" -u root ping >/dev/null 2>&1 && break
        sleep 1
    done
fi
mariadb --no-defaults --socket="$sock" -u root < src/schema.sql
mariadb --no-defaults --socket="$sock" -u root -e "CREATE USER IF NOT EXISTS 'rplan'@'127.0.0.1' IDENTIFIED BY 'rplan'; GRANT ALL ON syvinor.* TO 'rplan'@'127.0.0.1';"
