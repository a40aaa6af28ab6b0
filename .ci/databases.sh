#!/usr/bin/env bash
# The database servers the schema-import tests read (tests/Program.Tests/EditModelAppliance/DatabaseSchemaTests.cs):
# MariaDB (MySQL) and PostgreSQL from Debian's packages, started on 127.0.0.1 (ports 3306 and 5432), each with the
# database valreno_test, owned by the user valreno (password valreno), holding the table items and the procedure add_item.
# Run as root; safe to run again.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive

need=""
command -v mariadbd >/dev/null 2>&1 || [ -x /usr/sbin/mariadbd ] || need="$need mariadb-server"
command -v pg_ctlcluster >/dev/null 2>&1 || need="$need postgresql"
if [ -n "$need" ]; then
  apt-get update -qq
  apt-get install -y -qq $need >/dev/null
fi

# MariaDB, local connections only.
printf '[mysqld]\nbind-address = 127.0.0.1\nport = 3306\n' > /etc/mysql/mariadb.conf.d/99-valreno-tests.cnf
if ! mysqladmin --protocol=socket -u root status >/dev/null 2>&1; then
  service mariadb start >/dev/null
fi
for i in $(seq 1 30); do mysqladmin --protocol=socket -u root status >/dev/null 2>&1 && break; sleep 1; done
mysql --protocol=socket -u root <<'SQL'
CREATE DATABASE IF NOT EXISTS valreno_test;
CREATE USER IF NOT EXISTS 'valreno'@'127.0.0.1' IDENTIFIED BY 'valreno';
CREATE USER IF NOT EXISTS 'valreno'@'localhost' IDENTIFIED BY 'valreno';
GRANT ALL ON valreno_test.* TO 'valreno'@'127.0.0.1';
GRANT ALL ON valreno_test.* TO 'valreno'@'localhost';
USE valreno_test;
CREATE TABLE IF NOT EXISTS items (id INT NOT NULL PRIMARY KEY, name VARCHAR(40) NOT NULL, price DECIMAL(8,2) NULL);
DROP PROCEDURE IF EXISTS add_item;
CREATE PROCEDURE add_item(IN p_id INT, IN p_name VARCHAR(40)) INSERT INTO items (id, name) VALUES (p_id, p_name);
SQL

# PostgreSQL (Debian's cluster 15/main listens on localhost:5432 and takes passwords over TCP).
cluster=$(pg_lsclusters -h | awk 'NR==1 {print $1" "$2}')
if ! pg_lsclusters -h | awk 'NR==1 {print $4}' | grep -q online; then
  pg_ctlcluster $cluster start
fi
for i in $(seq 1 30); do su postgres -c "psql -qAtc 'select 1'" >/dev/null 2>&1 && break; sleep 1; done
su postgres -c "psql -qv ON_ERROR_STOP=1" <<'SQL'
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'valreno') THEN CREATE ROLE valreno LOGIN PASSWORD 'valreno'; END IF;
END $$;
SELECT 'CREATE DATABASE valreno_test OWNER valreno' WHERE NOT EXISTS (SELECT 1 FROM pg_database WHERE datname = 'valreno_test')\gexec
SQL
PGPASSWORD=valreno psql -q -h 127.0.0.1 -U valreno -d valreno_test -v ON_ERROR_STOP=1 <<'SQL'
SET client_min_messages = warning;
CREATE TABLE IF NOT EXISTS items (id INTEGER NOT NULL PRIMARY KEY, name VARCHAR(40) NOT NULL, price NUMERIC(8,2));
CREATE OR REPLACE FUNCTION add_item(p_id INTEGER, p_name VARCHAR) RETURNS INTEGER LANGUAGE SQL AS
  'INSERT INTO items (id, name) VALUES (p_id, p_name) RETURNING id';
SQL
echo "databases ready: MariaDB 127.0.0.1:3306, PostgreSQL 127.0.0.1:5432 (database valreno_test, user valreno)"
