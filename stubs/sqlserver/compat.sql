-- SQL Server stand-in: the SQL Server built-ins that the product's T-SQL uses and PostgreSQL lacks.
CREATE EXTENSION IF NOT EXISTS citext;

CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS $$ SELECT localtimestamp(3) $$;
CREATE FUNCTION getutcdate() RETURNS timestamp LANGUAGE sql AS $$ SELECT (now() AT TIME ZONE 'UTC')::timestamp(3) $$;
CREATE FUNCTION len(text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT length(rtrim($1)) $$;

-- datetime - n: n days earlier
CREATE FUNCTION tsql_datetime_minus_days(timestamp, integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT $1 - $2 * interval '1 day' $$;
CREATE OPERATOR - (LEFTARG = timestamp, RIGHTARG = integer, FUNCTION = tsql_datetime_minus_days);

-- string + string
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);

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
