-- Stand-in for Microsoft SQL Server: T-SQL operators that the translation in stubs/SqlServer leaves as written.
-- Applied before schema.sql.

-- String concatenation with + ('a' + col); NULL + text stays NULL, as in T-SQL.
CREATE FUNCTION tsql_concat(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2';
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = tsql_concat);

-- bit columns are boolean here; T-SQL compares them with 0 and 1 (seDraft = 0, 1 = [Extent1].[flag]).
CREATE FUNCTION tsql_bool_eq_int(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
CREATE FUNCTION tsql_int_eq_bool(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) = $2';
CREATE FUNCTION tsql_bool_ne_int(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> ($2 <> 0)';
CREATE FUNCTION tsql_int_ne_bool(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) <> $2';
CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql_bool_eq_int, COMMUTATOR = =, NEGATOR = <>);
CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tsql_int_eq_bool, COMMUTATOR = =, NEGATOR = <>);
CREATE OPERATOR <> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql_bool_ne_int, COMMUTATOR = <>, NEGATOR = =);
CREATE OPERATOR <> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tsql_int_ne_bool, COMMUTATOR = <>, NEGATOR = =);

-- What EF6 asks the server when a context starts (Database.Exists, engine edition 3 = not Azure).
CREATE FUNCTION db_id(name text) RETURNS integer LANGUAGE sql STABLE AS 'SELECT oid::integer FROM pg_database WHERE datname = lower(name)';
CREATE FUNCTION serverproperty(name text) RETURNS text LANGUAGE sql IMMUTABLE AS $$SELECT CASE WHEN lower(name) = 'engineedition' THEN '3' END$$;

-- SQL Server's default collation: text that differs only in case compares equal (given to every text column in schema.sql).
CREATE COLLATION ci (provider = icu, locale = 'und-u-ks-level2', deterministic = false);
