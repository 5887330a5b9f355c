-- T-SQL compatibility for the SQL Server stand-in (stubs/SqlServer): operators, functions and
-- aggregates in schema public that make the PostgreSQL form of LINQ to SQL's T-SQL behave as on
-- SQL Server. Load this file before the rest of db/. Safe to run again.

-- bit columns are boolean; T-SQL compares them with 1 and 0: [t0].[FLAG] = 1
CREATE OR REPLACE FUNCTION public.tsql_bool_eq(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
CREATE OR REPLACE FUNCTION public.tsql_bool_eq(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) = $2';
CREATE OR REPLACE FUNCTION public.tsql_bool_ne(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> ($2 <> 0)';
CREATE OR REPLACE FUNCTION public.tsql_bool_ne(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) <> $2';
DO $$
BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '=' AND oprleft = 'boolean'::regtype AND oprright = 'integer'::regtype) THEN
    CREATE OPERATOR public.= (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = public.tsql_bool_eq);
    CREATE OPERATOR public.= (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = public.tsql_bool_eq);
    CREATE OPERATOR public.<> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = public.tsql_bool_ne);
    CREATE OPERATOR public.<> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = public.tsql_bool_ne);
  END IF;
  -- string concatenation with +: @p0 + [t0].[NAME] (NULL if either side is NULL, as in T-SQL)
  IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+' AND oprleft = 'text'::regtype AND oprright = 'text'::regtype) THEN
    CREATE FUNCTION public.tsql_concat(text, text) RETURNS text LANGUAGE sql IMMUTABLE STRICT AS 'SELECT $1 || $2';
    CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = public.tsql_concat);
  END IF;
END $$;

-- ISNULL(x, y) and two-argument COALESCE: as COALESCE, and also bit with int (LINQ to SQL sends the
-- constant of x.FLAG ?? true as an int), giving int as T-SQL does.
CREATE OR REPLACE FUNCTION public.tsql_coalesce(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2)';
CREATE OR REPLACE FUNCTION public.tsql_coalesce(boolean, integer) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1::integer, $2)';
CREATE OR REPLACE FUNCTION public.tsql_coalesce(integer, boolean) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2::integer)';

-- CHARINDEX(find, in[, start])
CREATE OR REPLACE FUNCTION public.charindex(text, text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT strpos($2, $1)';
CREATE OR REPLACE FUNCTION public.charindex(text, text, integer) RETURNS integer LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN $3 <= 1 THEN strpos($2, $1) ELSE (SELECT CASE WHEN p = 0 THEN 0 ELSE p + $3 - 1 END FROM strpos(substr($2, $3), $1) p) END';
-- ROUND(float, n)
CREATE OR REPLACE FUNCTION public.round(double precision, integer) RETURNS double precision LANGUAGE sql IMMUTABLE AS
  'SELECT round($1::numeric, $2)::double precision';

-- SUM and AVG with T-SQL result types (SUM(int) is int, AVG(int) is int, ...): the stand-in writes
-- SUM(x) as tsql_sum(x) and AVG(x) as tsql_avg(x).
CREATE OR REPLACE FUNCTION public.tsql_sum_i2(integer, smallint) RETURNS integer LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN $2 IS NULL THEN $1 ELSE COALESCE($1, 0) + $2 END';
CREATE OR REPLACE FUNCTION public.tsql_avg_acc(numeric[], numeric) RETURNS numeric[] LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN $2 IS NULL THEN $1 ELSE ARRAY[$1[1] + 1, $1[2] + $2] END';
CREATE OR REPLACE FUNCTION public.tsql_avg_acc(numeric[], integer) RETURNS numeric[] LANGUAGE sql IMMUTABLE AS 'SELECT public.tsql_avg_acc($1, $2::numeric)';
CREATE OR REPLACE FUNCTION public.tsql_avg_acc(numeric[], smallint) RETURNS numeric[] LANGUAGE sql IMMUTABLE AS 'SELECT public.tsql_avg_acc($1, $2::numeric)';
CREATE OR REPLACE FUNCTION public.tsql_avg_acc(numeric[], bigint) RETURNS numeric[] LANGUAGE sql IMMUTABLE AS 'SELECT public.tsql_avg_acc($1, $2::numeric)';
CREATE OR REPLACE FUNCTION public.tsql_avg_num(numeric[]) RETURNS numeric LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN $1[1] = 0 THEN NULL ELSE $1[2] / $1[1] END';
CREATE OR REPLACE FUNCTION public.tsql_avg_int(numeric[]) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT trunc(public.tsql_avg_num($1))::integer';
CREATE OR REPLACE FUNCTION public.tsql_avg_bigint(numeric[]) RETURNS bigint LANGUAGE sql IMMUTABLE AS 'SELECT trunc(public.tsql_avg_num($1))::bigint';
CREATE OR REPLACE AGGREGATE public.tsql_sum(smallint) (SFUNC = public.tsql_sum_i2, STYPE = integer);
CREATE OR REPLACE AGGREGATE public.tsql_sum(integer) (SFUNC = int4pl, STYPE = integer);
CREATE OR REPLACE AGGREGATE public.tsql_sum(bigint) (SFUNC = int8pl, STYPE = bigint);
CREATE OR REPLACE AGGREGATE public.tsql_sum(numeric) (SFUNC = numeric_add, STYPE = numeric);
CREATE OR REPLACE AGGREGATE public.tsql_sum(real) (SFUNC = float4pl, STYPE = real);
CREATE OR REPLACE AGGREGATE public.tsql_sum(double precision) (SFUNC = float8pl, STYPE = double precision);
CREATE OR REPLACE AGGREGATE public.tsql_avg(smallint) (SFUNC = public.tsql_avg_acc, STYPE = numeric[], FINALFUNC = public.tsql_avg_int, INITCOND = '{0,0}');
CREATE OR REPLACE AGGREGATE public.tsql_avg(integer) (SFUNC = public.tsql_avg_acc, STYPE = numeric[], FINALFUNC = public.tsql_avg_int, INITCOND = '{0,0}');
CREATE OR REPLACE AGGREGATE public.tsql_avg(bigint) (SFUNC = public.tsql_avg_acc, STYPE = numeric[], FINALFUNC = public.tsql_avg_bigint, INITCOND = '{0,0}');
CREATE OR REPLACE AGGREGATE public.tsql_avg(numeric) (SFUNC = public.tsql_avg_acc, STYPE = numeric[], FINALFUNC = public.tsql_avg_num, INITCOND = '{0,0}');
CREATE OR REPLACE AGGREGATE public.tsql_avg(real) (SFUNC = float4_accum, STYPE = double precision[], FINALFUNC = float8_avg, INITCOND = '{0,0,0}');
CREATE OR REPLACE AGGREGATE public.tsql_avg(double precision) (SFUNC = float8_accum, STYPE = double precision[], FINALFUNC = float8_avg, INITCOND = '{0,0,0}');
