#!/usr/bin/env bash
# Stand-ins for the servers the back end talks to, installed and started on 127.0.0.1:
# MariaDB in sql_mode=MSSQL stands in for SQL Server (strict, and with no backslash escapes, as SQL Server is). Safe to run again where it already ran.
set -euo pipefail
cd "$(dirname "$0")/.."
DB_NAME=HubTest DB_USER=backend DB_PASSWORD=backend

if ! command -v mariadbd >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi

if ! mariadb-admin ping --silent >/dev/null 2>&1; then
    [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql >/dev/null
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    nohup mariadbd --user=mysql --bind-address=127.0.0.1 --port=3306 >/tmp/mariadb.log 2>&1 &
    for _ in $(seq 60); do mariadb-admin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi

mariadb <<SQL
SET GLOBAL sql_mode = 'MSSQL,STRICT_ALL_TABLES,NO_BACKSLASH_ESCAPES';
CREATE DATABASE IF NOT EXISTS Notifications;
CREATE DATABASE IF NOT EXISTS dbo;
CREATE DATABASE IF NOT EXISTS $DB_NAME;
CREATE USER IF NOT EXISTS '$DB_USER'@'%' IDENTIFIED BY '$DB_PASSWORD';
GRANT ALL ON Notifications.* TO '$DB_USER'@'%';
GRANT ALL ON dbo.* TO '$DB_USER'@'%';
GRANT ALL ON $DB_NAME.* TO '$DB_USER'@'%';
CREATE FUNCTION IF NOT EXISTS $DB_NAME.GETUTCDATE() RETURNS DATETIME RETURN UTC_TIMESTAMP();
SQL
mariadb < 001_TALTETRANotificationUtility/sql/schema.sql
