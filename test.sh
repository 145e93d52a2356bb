#!/usr/bin/env bash
# Builds the library and runs its tests against a MariaDB on this machine.
# Starts MariaDB when none answers (installing it when it is missing), creates the
# test database and its user, and exports the connection string the tests read.
set -euo pipefail
cd "$(dirname "$0")"

DB_NAME=${ORM_TEST_DATABASE:-orm_test}
DB_USER=${ORM_TEST_USER:-orm_test}
DB_PASSWORD=${ORM_TEST_PASSWORD:-orm-test-password}

if ! mariadb-admin ping --silent >/dev/null 2>&1; then
  if ! command -v mariadbd >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
  fi
  mkdir -p /run/mysqld
  chown mysql:mysql /run/mysqld
  [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql --datadir=/var/lib/mysql >/dev/null
  (mysqld_safe --user=mysql >/dev/null 2>&1 &)
  for _ in $(seq 60); do
    mariadb-admin ping --silent >/dev/null 2>&1 && break
    sleep 1
  done
  mariadb-admin ping --silent
fi

mariadb -uroot <<SQL
CREATE DATABASE IF NOT EXISTS \`$DB_NAME\`;
CREATE USER IF NOT EXISTS '$DB_USER'@'%' IDENTIFIED BY '$DB_PASSWORD';
ALTER USER '$DB_USER'@'%' IDENTIFIED BY '$DB_PASSWORD';
GRANT ALL PRIVILEGES ON \`$DB_NAME\`.* TO '$DB_USER'@'%';
SQL

export ORM_CONNECTION_STRING="Server=localhost;Database=$DB_NAME;User ID=$DB_USER;Password=$DB_PASSWORD"

dotnet test Backend.sln
