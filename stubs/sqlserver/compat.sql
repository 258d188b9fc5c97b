-- SQL Server stand-in: the SQL Server built-ins that the product's T-SQL uses and PostgreSQL lacks.
CREATE EXTENSION IF NOT EXISTS citext;

CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS $$ SELECT localtimestamp(3) $$;
CREATE FUNCTION getutcdate() RETURNS timestamp LANGUAGE sql AS $$ SELECT (now() AT TIME ZONE 'UTC')::timestamp(3) $$;
CREATE FUNCTION len(text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT length(rtrim($1)) $$;
-- string concatenation with +, as on SQL Server (a null gives null)
CREATE FUNCTION tsql_concat(text, text) RETURNS text LANGUAGE sql IMMUTABLE STRICT AS $$ SELECT $1 || $2 $$;
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = tsql_concat);
CREATE FUNCTION space(integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT repeat(' ', $1) $$;
CREATE FUNCTION year(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT extract(year FROM $1)::integer $$;
CREATE FUNCTION month(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT extract(month FROM $1)::integer $$;
-- DATEDIFF(d, a, b): the stand-in quotes the date part
CREATE FUNCTION datediff(part text, a timestamp, b timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
    SELECT CASE lower(part) WHEN 'yy' THEN extract(year FROM b)::integer - extract(year FROM a)::integer
                            WHEN 'year' THEN extract(year FROM b)::integer - extract(year FROM a)::integer
                            WHEN 'mm' THEN (extract(year FROM b)::integer - extract(year FROM a)::integer) * 12 + extract(month FROM b)::integer - extract(month FROM a)::integer
                            WHEN 'month' THEN (extract(year FROM b)::integer - extract(year FROM a)::integer) * 12 + extract(month FROM b)::integer - extract(month FROM a)::integer
                            ELSE b::date - a::date END $$;
