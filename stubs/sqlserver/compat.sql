-- SQL Server stand-in: the SQL Server built-ins that the product's T-SQL uses and PostgreSQL lacks.
CREATE EXTENSION IF NOT EXISTS citext;

CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS $$ SELECT localtimestamp(3) $$;
CREATE FUNCTION getutcdate() RETURNS timestamp LANGUAGE sql AS $$ SELECT (now() AT TIME ZONE 'UTC')::timestamp(3) $$;
CREATE FUNCTION len(text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT length(rtrim($1)) $$;
CREATE FUNCTION year(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT extract(year FROM $1)::integer $$;
CREATE FUNCTION month(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT extract(month FROM $1)::integer $$;
-- STR(number [, length [, decimals]]): right-justified in length characters, '*' when it does not fit
CREATE FUNCTION str(numeric, integer DEFAULT 10, integer DEFAULT 0) RETURNS text LANGUAGE sql IMMUTABLE AS $$
    SELECT CASE WHEN length(round($1, $3)::text) > $2 THEN repeat('*', $2) ELSE lpad(round($1, $3)::text, $2) END $$;

-- string concatenation with + (a NULL on either side gives NULL, as on SQL Server)
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);

-- SQL Server's catalogue, as far as PostgreSQL can tell it: the databases of this server and their size.
-- PostgreSQL has one write-ahead log for the whole server, no log file per database: master_files lists data only.
CREATE SCHEMA sys;
CREATE VIEW sys.databases AS
    SELECT datname::citext AS name, oid::integer AS database_id,
           (CASE WHEN datallowconn THEN 'ONLINE' ELSE 'OFFLINE' END)::citext AS state_desc
    FROM pg_database WHERE NOT datistemplate;
CREATE VIEW sys.master_files AS
    SELECT oid::integer AS database_id, 0 AS type, 'ROWS'::citext AS type_desc, (pg_database_size(oid) / 8192)::integer AS size
    FROM pg_database WHERE NOT datistemplate AND datallowconn;
CREATE FUNCTION db_name() RETURNS citext LANGUAGE sql STABLE AS $$ SELECT current_database()::citext $$;
CREATE FUNCTION db_name(integer) RETURNS citext LANGUAGE sql STABLE AS $$ SELECT name FROM sys.databases WHERE database_id = $1 $$;
-- DATABASEPROPERTYEX(db, 'Status'): ONLINE / OFFLINE, NULL for a database the server does not have
CREATE FUNCTION databasepropertyex(text, text) RETURNS citext LANGUAGE sql STABLE AS $$
    SELECT state_desc FROM sys.databases WHERE name = $1::citext AND lower($2) = 'status' $$;
-- SERVERPROPERTY: the engine's own version and name
CREATE FUNCTION serverproperty(text) RETURNS citext LANGUAGE sql STABLE AS $$
    SELECT (CASE lower($1) WHEN 'productversion' THEN split_part(current_setting('server_version'), ' ', 1)
                           WHEN 'edition' THEN 'PostgreSQL (SQL Server stand-in)' END)::citext $$;

-- the text of a date in a CONVERT style (the translator writes CONVERT(type, x, style) as CAST(tsql_style(x, style) AS type));
-- style 120, yyyy-mm-dd hh:mi:ss, the one the code uses
CREATE FUNCTION tsql_style(timestamp, integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$
    SELECT to_char($1, CASE $2 WHEN 120 THEN 'YYYY-MM-DD HH24:MI:SS' END) $$;
CREATE FUNCTION space(integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT repeat(' ', $1) $$;
-- DATEDIFF(d, a, b): the stand-in quotes the date part
CREATE FUNCTION datediff(part text, a timestamp, b timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
    SELECT CASE lower(part) WHEN 'yy' THEN extract(year FROM b)::integer - extract(year FROM a)::integer
                            WHEN 'year' THEN extract(year FROM b)::integer - extract(year FROM a)::integer
                            WHEN 'mm' THEN (extract(year FROM b)::integer - extract(year FROM a)::integer) * 12 + extract(month FROM b)::integer - extract(month FROM a)::integer
                            WHEN 'month' THEN (extract(year FROM b)::integer - extract(year FROM a)::integer) * 12 + extract(month FROM b)::integer - extract(month FROM a)::integer
                            ELSE b::date - a::date END $$;
