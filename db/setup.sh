#!/bin/bash
# Installs MariaDB if missing, starts it without systemd if it isn't answering, loads the three
# databases of db/*.sql and gives the user CAMPING_DB_USER / CAMPING_DB_PASSWORD (defaults
# camping / camping) every right on them. Run as root; re-runnable.
set -e
cd "$(dirname "$0")"
user="${CAMPING_DB_USER:-camping}"
password="${CAMPING_DB_PASSWORD:-camping}"

if ! command -v mariadbd >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld
    chown mysql:mysql /run/mysqld
    [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql >/dev/null
    mariadbd-safe >/dev/null 2>&1 &
    for i in $(seq 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi

cat camping_paradis.sql camping_analytics.sql master_server_data.sql | mariadb
mariadb <<SQL
CREATE OR REPLACE USER '$user'@'%' IDENTIFIED BY '$password';
GRANT ALL ON \`camping paradis\`.* TO '$user'@'%';
GRANT ALL ON \`camping analytics\`.* TO '$user'@'%';
GRANT ALL ON \`master server data\`.* TO '$user'@'%';
SQL
echo "MariaDB ready on 127.0.0.1:3306 for user $user"
