#!/usr/bin/env bash
# The local database host for the tests and the example: MariaDB on 127.0.0.1 with a port and a
# data folder of its own, reached through MySql.Data and through unixODBC with the MariaDB driver.
#   scripts/db.sh start   installs what is missing, starts the server, creates database and user
#   scripts/db.sh stop    stops the server that start started
# Settings (environment variables, with their defaults):
#   ALLADOR_DB_PORT=3307  ALLADOR_DB_DIR=<project>/.db  ALLADOR_DB_NAME=allador
#   ALLADOR_DB_USER=allador  ALLADOR_DB_PASSWORD=allador
set -euo pipefail

root=$(cd "$(dirname "$0")/.." && pwd)
port=${ALLADOR_DB_PORT:-3307}
dir=${ALLADOR_DB_DIR:-$root/.db}
name=${ALLADOR_DB_NAME:-allador}
user=${ALLADOR_DB_USER:-allador}
password=${ALLADOR_DB_PASSWORD:-allador}
socket=$dir/mysqld.sock

as_root() { if [ "$(id -u)" = 0 ]; then "$@"; else sudo "$@"; fi; }

install_missing() {
    local missing=()
    for package in mariadb-server mariadb-client unixodbc odbc-mariadb; do
        dpkg-query -W -f='${Status}' "$package" 2>/dev/null | grep -q "ok installed" || missing+=("$package")
    done
    if [ ${#missing[@]} -gt 0 ]; then
        echo "db.sh: installing ${missing[*]}"
        as_root apt-get update -qq
        as_root env DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends "${missing[@]}" >/dev/null
    fi
}

client() { mariadb --protocol=socket --socket="$socket" -uroot "$@"; }

running() { [ -S "$socket" ] && mariadb-admin --socket="$socket" -uroot ping >/dev/null 2>&1; }

start() {
    install_missing
    if running; then
        echo "db.sh: MariaDB already running on 127.0.0.1:$port"
        return 0
    fi
    mkdir -p "$dir"
    if [ ! -d "$dir/data/mysql" ]; then
        mariadb-install-db --user="$(id -un)" --datadir="$dir/data" --auth-root-authentication-method=socket >/dev/null
    fi
    /usr/sbin/mariadbd --no-defaults --user="$(id -un)" --datadir="$dir/data" --socket="$socket" \
        --pid-file="$dir/mysqld.pid" --bind-address=127.0.0.1 --port="$port" \
        --log-error="$dir/error.log" >/dev/null 2>&1 &
    for _ in $(seq 1 60); do
        running && break
        sleep 0.5
    done
    running || { echo "db.sh: MariaDB did not start, see $dir/error.log" >&2; exit 1; }
    client <<SQL
CREATE DATABASE IF NOT EXISTS \`$name\`;
CREATE USER IF NOT EXISTS '$user'@'%' IDENTIFIED BY '$password';
CREATE USER IF NOT EXISTS '$user'@'localhost' IDENTIFIED BY '$password';
GRANT ALL ON \`$name\`.* TO '$user'@'%';
GRANT ALL ON \`$name\`.* TO '$user'@'localhost';
SQL
    echo "db.sh: MariaDB running on 127.0.0.1:$port, database $name"
}

stop() {
    if running; then
        mariadb-admin --socket="$socket" -uroot shutdown
        echo "db.sh: MariaDB stopped"
    fi
}

case "${1:-start}" in
    start) start ;;
    stop) stop ;;
    *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
