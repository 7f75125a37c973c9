#!/usr/bin/env bash
# Stand-ins for the servers the back end talks to, installed and started on 127.0.0.1:
# MariaDB in sql_mode=MSSQL for SQL Server (strict, and with no backslash escapes, as SQL Server is),
# aiosmtpd for the SMTP server and stubs/SnsStub for Amazon SNS. Safe to run again where it already ran.
set -euo pipefail
cd "$(dirname "$0")/.."
DB_NAME=HubTest DB_USER=backend DB_PASSWORD=backend

if ! command -v mariadbd >/dev/null || ! /usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server python3-aiosmtpd openssl ca-certificates >/dev/null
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
mariadb < TALTETRA.NotificationUtility/sql/schema.sql

# The SMTP server: Debian's aiosmtpd on 127.0.0.1:587 with STARTTLS, a self-signed certificate for
# localhost that the system trusts, each mail written to the Maildir $OUT/mail.
# Amazon SNS: stubs/SnsStub on 127.0.0.1:4575, each SMS appended to $OUT/sms-outbox.txt.
OUT=/tmp/backend-stubs
mkdir -p "$OUT"
listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_for() { for _ in $(seq 60); do listening "$1" && return; sleep 1; done; echo "nothing listens on $1" >&2; exit 1; }

CERT=/usr/local/share/ca-certificates/backend-smtp-localhost.crt
if [ ! -f "$CERT" ] || [ ! -f "$OUT/smtp.key" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
        -keyout "$OUT/smtp.key" -out "$CERT" 2>/dev/null
    update-ca-certificates >/dev/null 2>&1
fi
if ! listening 587; then
    nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:587 --tlscert "$CERT" --tlskey "$OUT/smtp.key" \
        -c aiosmtpd.handlers.Mailbox "$OUT/mail" >"$OUT/smtp.log" 2>&1 &
    wait_for 587
fi

if ! listening 4575; then
    dotnet build stubs/SnsStub -v q -nologo >/dev/null
    nohup dotnet run --no-build --project stubs/SnsStub -- --urls http://127.0.0.1:4575 --outbox "$OUT/sms-outbox.txt" >"$OUT/sns.log" 2>&1 &
    wait_for 4575
fi
