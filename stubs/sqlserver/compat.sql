-- Stand-in for the SQL Server and AS400 (iSeries) database servers: the T-SQL functions and
-- comparisons the library's SQL uses, loaded into each stand-in database (safe to load again).

CREATE OR REPLACE FUNCTION dbo.getdate() RETURNS timestamp
    LANGUAGE sql STABLE AS $$ SELECT localtimestamp $$;

CREATE OR REPLACE FUNCTION dbo.getutcdate() RETURNS timestamp
    LANGUAGE sql STABLE AS $$ SELECT now() AT TIME ZONE 'UTC' $$;

-- T-SQL unit names and abbreviations, as PostgreSQL's
CREATE OR REPLACE FUNCTION dbo.tsql_unit(unit text) RETURNS text
    LANGUAGE sql IMMUTABLE STRICT AS $$
    SELECT CASE lower(unit)
        WHEN 'year' THEN 'year' WHEN 'yy' THEN 'year' WHEN 'yyyy' THEN 'year'
        WHEN 'quarter' THEN 'quarter' WHEN 'qq' THEN 'quarter' WHEN 'q' THEN 'quarter'
        WHEN 'month' THEN 'month' WHEN 'mm' THEN 'month' WHEN 'm' THEN 'month'
        WHEN 'week' THEN 'week' WHEN 'wk' THEN 'week' WHEN 'ww' THEN 'week'
        WHEN 'day' THEN 'day' WHEN 'dd' THEN 'day' WHEN 'd' THEN 'day'
        WHEN 'dayofyear' THEN 'day' WHEN 'dy' THEN 'day' WHEN 'y' THEN 'day'
        WHEN 'weekday' THEN 'day' WHEN 'dw' THEN 'day' WHEN 'w' THEN 'day'
        WHEN 'hour' THEN 'hour' WHEN 'hh' THEN 'hour'
        WHEN 'minute' THEN 'minute' WHEN 'mi' THEN 'minute' WHEN 'n' THEN 'minute'
        WHEN 'second' THEN 'second' WHEN 'ss' THEN 'second' WHEN 's' THEN 'second'
        WHEN 'millisecond' THEN 'millisecond' WHEN 'ms' THEN 'millisecond'
        WHEN 'microsecond' THEN 'microsecond' WHEN 'mcs' THEN 'microsecond'
    END $$;

CREATE OR REPLACE FUNCTION dbo.dateadd(unit text, n double precision, d timestamp)
    RETURNS timestamp LANGUAGE plpgsql IMMUTABLE AS $$
DECLARE u text := dbo.tsql_unit(unit);
BEGIN
    IF u IS NULL THEN RAISE EXCEPTION 'dateadd: unknown unit %', unit; END IF;
    IF u = 'quarter' THEN RETURN d + make_interval(months => 3 * trunc(n)::int); END IF;
    RETURN d + trunc(n) * ('1 ' || u)::interval;
END $$;

-- number of unit boundaries crossed from a to b
CREATE OR REPLACE FUNCTION dbo.datediff(unit text, a timestamp, b timestamp)
    RETURNS integer LANGUAGE plpgsql IMMUTABLE AS $$
DECLARE u text := dbo.tsql_unit(unit);
BEGIN
    IF u IS NULL THEN RAISE EXCEPTION 'datediff: unknown unit %', unit; END IF;
    RETURN CASE u
        WHEN 'year' THEN extract(year FROM b) - extract(year FROM a)
        WHEN 'quarter' THEN (extract(year FROM b) * 4 + extract(quarter FROM b))
                          - (extract(year FROM a) * 4 + extract(quarter FROM a))
        WHEN 'month' THEN (extract(year FROM b) * 12 + extract(month FROM b))
                        - (extract(year FROM a) * 12 + extract(month FROM a))
        -- weeks start on Sunday; 1899-12-31 was one
        WHEN 'week' THEN floor((b::date - date '1899-12-31') / 7.0)
                       - floor((a::date - date '1899-12-31') / 7.0)
        WHEN 'day' THEN b::date - a::date
        ELSE (extract(epoch FROM date_trunc(u, b)) - extract(epoch FROM date_trunc(u, a)))
             / CASE u WHEN 'hour' THEN 3600 WHEN 'minute' THEN 60 WHEN 'second' THEN 1
                      WHEN 'millisecond' THEN 0.001 ELSE 0.000001 END
    END;
END $$;

-- CONVERT(type, d, 120): 'yyyy-mm-dd hh:mi:ss'
CREATE OR REPLACE FUNCTION dbo.convert120(d timestamp) RETURNS text
    LANGUAGE sql IMMUTABLE STRICT AS $$ SELECT to_char(d, 'YYYY-MM-DD HH24:MI:SS') $$;

-- bit columns compared with 0/1: any non-zero integer is 1, as T-SQL converts it to bit
CREATE OR REPLACE FUNCTION dbo.bool_eq_int(boolean, integer) RETURNS boolean
    LANGUAGE sql IMMUTABLE AS $$ SELECT $1 = ($2 <> 0) $$;
CREATE OR REPLACE FUNCTION dbo.bool_ne_int(boolean, integer) RETURNS boolean
    LANGUAGE sql IMMUTABLE AS $$ SELECT $1 <> ($2 <> 0) $$;
CREATE OR REPLACE FUNCTION dbo.int_eq_bool(integer, boolean) RETURNS boolean
    LANGUAGE sql IMMUTABLE AS $$ SELECT ($1 <> 0) = $2 $$;
CREATE OR REPLACE FUNCTION dbo.int_ne_bool(integer, boolean) RETURNS boolean
    LANGUAGE sql IMMUTABLE AS $$ SELECT ($1 <> 0) <> $2 $$;

DO $$
DECLARE o record;
BEGIN
    FOR o IN SELECT * FROM (VALUES ('=', 'boolean', 'integer', 'bool_eq_int'),
                                   ('<>', 'boolean', 'integer', 'bool_ne_int'),
                                   ('=', 'integer', 'boolean', 'int_eq_bool'),
                                   ('<>', 'integer', 'boolean', 'int_ne_bool')) v(op, l, r, f)
    LOOP
        IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = o.op
                       AND oprleft = o.l::regtype AND oprright = o.r::regtype
                       AND oprnamespace = 'dbo'::regnamespace) THEN
            EXECUTE format('CREATE OPERATOR dbo.%s (LEFTARG = %s, RIGHTARG = %s, FUNCTION = dbo.%s)',
                           o.op, o.l, o.r, o.f);
        END IF;
    END LOOP;
END $$;

-- integers stored into bit columns (INSERT/UPDATE), as T-SQL converts them
UPDATE pg_cast SET castcontext = 'a'
 WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype AND castcontext = 'e';
