#!/usr/bin/env bash
# Starts PostgreSQL and loads the stand-in practice database: role vision, password vision,
# database practice, schema practice.sql. Run as root; the role and database are made when missing.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
service postgresql start
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -v role=vision -v password=vision <<'SQL'
SELECT format('CREATE ROLE %I LOGIN PASSWORD %L', :'role', :'password') WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = :'role') \gexec
SELECT format('CREATE DATABASE practice OWNER %I', :'role') WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'practice') \gexec
SQL
PGOPTIONS=--client-min-messages=warning PGPASSWORD=vision psql -q -v ON_ERROR_STOP=1 -h localhost -U vision -d practice -f "$here/practice.sql"
