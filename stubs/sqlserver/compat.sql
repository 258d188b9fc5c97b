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

-- msdb's backup and restore history: empty, since no backup of the stand-in is taken (msdb.dbo. is dropped from the names)
CREATE TABLE backupset (database_name citext, type char(1), backup_finish_date timestamp);
CREATE TABLE restorehistory (destination_database_name citext, restore_date timestamp, restore_type char(1), recovery smallint);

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

-- datetime - n: n days earlier
CREATE FUNCTION tsql_datetime_minus_days(timestamp, integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT $1 - $2 * interval '1 day' $$;
CREATE OPERATOR - (LEFTARG = timestamp, RIGHTARG = integer, FUNCTION = tsql_datetime_minus_days);

-- CONVERT(char(n) | varchar(n), value, style) and CAST(value AS VARCHAR): the translator sends tsql_convert_text(n, fixed, value, style);
-- a date in the style asked for (0, SQL Server's default: "Jan  5 2031  9:30AM")
CREATE FUNCTION tsql_convert_text(n integer, fixed boolean, val timestamp, style integer DEFAULT 0) RETURNS text LANGUAGE sql IMMUTABLE AS $$
    SELECT CASE WHEN fixed THEN rpad(s, n) ELSE left(s, n) END
    FROM (SELECT CASE style WHEN 120 THEN to_char(val, 'YYYY-MM-DD HH24:MI:SS') WHEN 121 THEN to_char(val, 'YYYY-MM-DD HH24:MI:SS.MS')
                            WHEN 23 THEN to_char(val, 'YYYY-MM-DD') WHEN 103 THEN to_char(val, 'DD/MM/YYYY') WHEN 101 THEN to_char(val, 'MM/DD/YYYY')
                            WHEN 108 THEN to_char(val, 'HH24:MI:SS')
                            ELSE to_char(val, 'Mon ') || lpad(to_char(val, 'FMDD'), 2) || to_char(val, ' YYYY ') || lpad(to_char(val, 'FMHH12'), 2) || to_char(val, ':MIAM') END AS s) v $$;
CREATE FUNCTION tsql_convert_text(n integer, fixed boolean, val text, style integer DEFAULT 0) RETURNS text LANGUAGE sql IMMUTABLE AS $$
    SELECT CASE WHEN fixed THEN rpad(val, n) ELSE left(val, n) END $$;
CREATE FUNCTION tsql_convert_text(n integer, fixed boolean, val numeric, style integer DEFAULT 0) RETURNS text LANGUAGE sql IMMUTABLE AS $$
    SELECT tsql_convert_text(n, fixed, val::text) $$;
CREATE FUNCTION tsql_convert_text(n integer, fixed boolean, val double precision, style integer DEFAULT 0) RETURNS text LANGUAGE sql IMMUTABLE AS $$
    SELECT tsql_convert_text(n, fixed, val::text) $$;

-- the system catalogue of SQL Server: tables ('U') and views ('V') of the database, and their columns
CREATE VIEW sysobjects AS
SELECT c.relname::citext AS name, c.oid::integer AS id, (CASE c.relkind WHEN 'v' THEN 'V' ELSE 'U' END)::citext AS xtype
FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
WHERE n.nspname = current_schema() AND c.relkind IN ('r', 'v');
CREATE VIEW syscolumns AS
SELECT a.attrelid::integer AS id, a.attname::citext AS name, a.attnum AS colid
FROM pg_attribute a WHERE a.attnum > 0 AND NOT a.attisdropped;

-- INFORMATION_SCHEMA.TABLE_CONSTRAINTS as SQL Server shows it: the default schema is dbo, names compare without case
CREATE SCHEMA tsql_information_schema;
CREATE VIEW tsql_information_schema.table_constraints AS
SELECT constraint_catalog::citext AS constraint_catalog, (CASE constraint_schema WHEN 'public' THEN 'dbo' ELSE constraint_schema END)::citext AS constraint_schema,
       constraint_name::citext AS constraint_name, table_catalog::citext AS table_catalog,
       (CASE table_schema WHEN 'public' THEN 'dbo' ELSE table_schema END)::citext AS table_schema,
       table_name::citext AS table_name, constraint_type::citext AS constraint_type
FROM information_schema.table_constraints;

-- a text compared with a number is converted to the number, as SQL Server does
CREATE FUNCTION tsql_text_eq_int(citext, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT $1::text::integer = $2 $$;
CREATE OPERATOR = (LEFTARG = citext, RIGHTARG = integer, FUNCTION = tsql_text_eq_int);
