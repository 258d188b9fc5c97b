-- SQL Server stand-in: the SQL Server built-ins that the product's T-SQL uses and PostgreSQL lacks.
CREATE EXTENSION IF NOT EXISTS citext;

CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS $$ SELECT localtimestamp(3) $$;
CREATE FUNCTION getutcdate() RETURNS timestamp LANGUAGE sql AS $$ SELECT (now() AT TIME ZONE 'UTC')::timestamp(3) $$;
CREATE FUNCTION len(text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT length(rtrim($1)) $$;

-- string concatenation with +, as SQL Server writes it (a null part gives null)
CREATE FUNCTION tsql_concat(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1 || $2 $$;
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = tsql_concat);
-- STR(number [, length [, decimals]]): the number right-justified in length characters
CREATE FUNCTION str(numeric, integer DEFAULT 10, integer DEFAULT 0) RETURNS text LANGUAGE sql IMMUTABLE AS $$
    SELECT CASE WHEN length(round($1, $3)::text) > $2 THEN repeat('*', $2) ELSE lpad(round($1, $3)::text, $2) END $$;
-- the text of a date in a CONVERT style (the translator writes CONVERT(type, x, style) as CAST(tsql_style(x, style) AS type));
-- style 120, yyyy-mm-dd hh:mi:ss, the one the code uses
CREATE FUNCTION tsql_style(timestamp, integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$
    SELECT to_char($1, CASE $2 WHEN 120 THEN 'YYYY-MM-DD HH24:MI:SS' END) $$;
