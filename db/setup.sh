#!/bin/bash
# Creates the registry database on the local PostgreSQL (run as root), loads the SQL files of db/ in
# name order, then the CSV files of db/data and of every further folder given, in name order. A file
# NN_schema.TABLE.csv fills "schema"."TABLE" with the columns named in its header line.
# usage: db/setup.sh DBNAME [DATA_DIR ...]
set -euo pipefail
db=$1; shift
here=$(cd "$(dirname "$0")" && pwd)
as_pg() { su postgres -c "$*"; }
as_pg "psql -q -o /dev/null -v ON_ERROR_STOP=1" <<SQL 2> /dev/null
SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = '$db' AND pid <> pg_backend_pid();
DROP DATABASE IF EXISTS "$db";
DO \$\$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'efr') THEN CREATE ROLE efr LOGIN PASSWORD 'efr'; END IF;
END \$\$;
CREATE DATABASE "$db" OWNER efr;
SQL
run() { PGPASSWORD=efr psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U efr -d "$db" "$@"; }
for sql in "$here"/*.sql; do run -f "$sql" > /dev/null; done
for dir in "$here/data" "$@"; do
  for csv in $(ls "$dir"/*.csv 2>/dev/null | sort); do
    name=$(basename "$csv" .csv); name=${name#*_}
    columns=$(head -1 "$csv" | tr -d '\r' | sed 's/\([^,]*\)/"\1"/g')
    run -c "\\copy \"${name%%.*}\".\"${name#*.}\" ($columns) FROM '$csv' CSV HEADER"
  done
done
# Identity columns continue after the highest id loaded.
run > /dev/null <<'SQL'
DO $$ DECLARE c record; BEGIN
  FOR c IN SELECT table_schema, table_name, column_name FROM information_schema.columns
           WHERE is_identity = 'YES' AND table_schema IN ('dbo', 'EFR') LOOP
    EXECUTE format('SELECT setval(pg_get_serial_sequence(%L, %L), GREATEST((SELECT max(%I) FROM %I.%I), 0) + 1, false)',
                   format('%I.%I', c.table_schema, c.table_name), c.column_name, c.column_name, c.table_schema, c.table_name);
  END LOOP;
END $$;
SQL
