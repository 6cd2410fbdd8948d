#!/usr/bin/env bash
# Server stand-in: the client's database server can't be had here, so this installs, starts and
# prepares MariaDB, to which the client stand-in (stubs/iAnywhere.Data.SQLAnywhere) hands every
# statement. A schema is an owner; demo's views give the catalog the program queries.
set -e
if ! command -v mariadbd >/dev/null; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
service mariadb start
mariadb <<'SQL'
CREATE USER IF NOT EXISTS 'DBA'@'localhost' IDENTIFIED BY 'sql';
GRANT ALL PRIVILEGES ON *.* TO 'DBA'@'localhost';
CREATE DATABASE IF NOT EXISTS demo;
CREATE DATABASE IF NOT EXISTS DBA;
CREATE OR REPLACE VIEW demo.SYSUSER AS SELECT SCHEMA_NAME AS user_id, SCHEMA_NAME AS user_name FROM information_schema.SCHEMATA;
CREATE OR REPLACE VIEW demo.SYSTAB AS SELECT TABLE_NAME AS table_name, TABLE_SCHEMA AS creator FROM information_schema.TABLES;
CREATE OR REPLACE VIEW demo.SYSPROCEDURE AS SELECT ROUTINE_NAME AS proc_name, ROUTINE_SCHEMA AS creator FROM information_schema.ROUTINES;
SQL
