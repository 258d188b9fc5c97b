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
-- string concatenation with +
CREATE FUNCTION text_plus(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1 || $2 $$;
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = text_plus);
