-- Stand-in for Microsoft SQL Server (not SQL Server): the helper objects in PostgreSQL that the rewritten T-SQL uses,
-- in one place: SQL Server's catalog views and functions, BIT compared and set with 0 and 1, and the tables where
-- T-SQL routines (kept as text) and triggers (recorded, never run) are written. Run at every start.
CREATE SCHEMA IF NOT EXISTS sys;
CREATE SCHEMA IF NOT EXISTS ss_information_schema;
CREATE SEQUENCE IF NOT EXISTS sys.ss_ids START 1000000000;
CREATE TABLE IF NOT EXISTS sys.ss_gatilhos (object_id int DEFAULT nextval('sys.ss_ids') PRIMARY KEY, name text, parent_object_id int);
CREATE TABLE IF NOT EXISTS sys.ss_rotinas (object_id int DEFAULT nextval('sys.ss_ids') PRIMARY KEY, name text, type text, parametros text, corpo text);

CREATE OR REPLACE VIEW sys.objects AS
  SELECT c.oid::int AS object_id, upper(c.relname) AS name, CASE c.relkind WHEN 'v' THEN 'V' ELSE 'U' END AS type, 0 AS parent_object_id
    FROM pg_class c WHERE c.relnamespace = 'public'::regnamespace AND c.relkind IN ('r', 'v')
  UNION ALL
  SELECT k.oid::int, upper(k.conname), CASE k.contype WHEN 'p' THEN 'PK' WHEN 'f' THEN 'F' WHEN 'u' THEN 'UQ' ELSE 'C' END, k.conrelid::int
    FROM pg_constraint k WHERE k.connamespace = 'public'::regnamespace AND k.conrelid <> 0
  UNION ALL
  SELECT g.object_id, g.name, 'TR', g.parent_object_id FROM sys.ss_gatilhos g WHERE EXISTS (SELECT 1 FROM pg_class c WHERE c.oid = g.parent_object_id)
  UNION ALL
  SELECT r.object_id, r.name, r.type, 0 FROM sys.ss_rotinas r;

CREATE OR REPLACE VIEW sys.sysobjects AS SELECT object_id AS id, name, type AS xtype, parent_object_id AS parent_obj FROM sys.objects;
CREATE OR REPLACE VIEW sys.triggers AS SELECT object_id, name, parent_object_id AS parent_id FROM sys.objects WHERE type = 'TR';

CREATE OR REPLACE VIEW sys.foreign_keys AS
  SELECT k.oid::int AS object_id, upper(k.conname) AS name, k.conrelid::int AS parent_object_id, k.confrelid::int AS referenced_object_id
    FROM pg_constraint k WHERE k.contype = 'f' AND k.connamespace = 'public'::regnamespace;
CREATE OR REPLACE VIEW sys.foreign_key_columns AS
  SELECT k.oid::int AS constraint_object_id, k.conrelid::int AS parent_object_id, k.conkey[1]::int AS parent_column_id,
         k.confrelid::int AS referenced_object_id, k.confkey[1]::int AS referenced_column_id
    FROM pg_constraint k WHERE k.contype = 'f' AND k.connamespace = 'public'::regnamespace;

-- PostgreSQL's types as SQL Server's: type id, max_length, precision, scale
CREATE OR REPLACE VIEW sys.ss_tipos (typname, xtype, max_length, precision, scale) AS VALUES
  ('int4', 56, 4, 10, 0), ('int2', 52, 2, 5, 0), ('int8', 127, 8, 19, 0), ('bool', 104, 1, 1, 0),
  ('varchar', 167, -1, 0, 0), ('text', 167, -1, 0, 0), ('bpchar', 175, -1, 0, 0), ('numeric', 106, 17, 38, 0),
  ('float8', 62, 8, 53, 0), ('float4', 59, 4, 24, 0), ('timestamp', 61, 8, 23, 3), ('date', 40, 3, 10, 0),
  ('time', 41, 5, 16, 7), ('bytea', 165, -1, 0, 0);
CREATE OR REPLACE VIEW sys.systypes (name, xtype, xusertype) AS SELECT n, x, x FROM (VALUES
  ('int', 56), ('smallint', 52), ('bigint', 127), ('bit', 104), ('varchar', 167), ('char', 175), ('decimal', 106),
  ('float', 62), ('real', 59), ('datetime', 61), ('date', 40), ('time', 41), ('varbinary', 165)) AS v (n, x);

CREATE OR REPLACE VIEW sys.columns AS
  SELECT a.attrelid::int AS object_id, upper(a.attname) AS name, a.attnum::int AS column_id,
         coalesce(m.xtype, 167) AS system_type_id, coalesce(m.xtype, 167) AS user_type_id,
         CASE WHEN t.typname IN ('varchar', 'bpchar') AND a.atttypmod > 0 THEN a.atttypmod - 4
              WHEN t.typname = 'numeric' AND a.atttypmod > 0 THEN
                CASE WHEN (a.atttypmod - 4) >> 16 <= 9 THEN 5 WHEN (a.atttypmod - 4) >> 16 <= 19 THEN 9 WHEN (a.atttypmod - 4) >> 16 <= 28 THEN 13 ELSE 17 END
              ELSE coalesce(m.max_length, -1) END AS max_length,
         CASE WHEN t.typname = 'numeric' AND a.atttypmod > 0 THEN (a.atttypmod - 4) >> 16 ELSE coalesce(m.precision, 0) END AS precision,
         CASE WHEN t.typname = 'numeric' AND a.atttypmod > 0 THEN (a.atttypmod - 4) & 65535 ELSE coalesce(m.scale, 0) END AS scale,
         NOT a.attnotnull AS is_nullable, a.attidentity <> '' AS is_identity
    FROM pg_attribute a
    JOIN pg_class c ON c.oid = a.attrelid AND c.relnamespace = 'public'::regnamespace AND c.relkind IN ('r', 'v')
    JOIN pg_type t ON t.oid = a.atttypid
    LEFT JOIN sys.ss_tipos m ON m.typname = t.typname
   WHERE a.attnum > 0 AND NOT a.attisdropped;

CREATE OR REPLACE VIEW ss_information_schema.tables AS
  SELECT 'dbo'::text AS table_schema, name AS table_name, CASE type WHEN 'V' THEN 'VIEW' ELSE 'BASE TABLE' END AS table_type
    FROM sys.objects WHERE type IN ('U', 'V');
CREATE OR REPLACE VIEW ss_information_schema.columns AS
  SELECT 'dbo'::text AS table_schema, o.name AS table_name, c.name AS column_name, c.column_id AS ordinal_position,
         CASE WHEN c.is_nullable THEN 'YES' ELSE 'NO' END AS is_nullable
    FROM sys.columns c JOIN sys.objects o ON o.object_id = c.object_id;

CREATE OR REPLACE FUNCTION sys.getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT localtimestamp(3)';
CREATE OR REPLACE FUNCTION sys.object_id(nome text) RETURNS int LANGUAGE sql STABLE AS
  $$ SELECT object_id FROM sys.objects WHERE name = upper(regexp_replace(nome, '^.*\.|[\[\]]', '', 'g')) LIMIT 1 $$;
CREATE OR REPLACE FUNCTION sys.object_name(id int) RETURNS text LANGUAGE sql STABLE AS
  $$ SELECT name FROM sys.objects WHERE object_id = id LIMIT 1 $$;
CREATE OR REPLACE FUNCTION sys.col_name(tabela int, coluna int) RETURNS text LANGUAGE sql STABLE AS
  $$ SELECT upper(attname::text) FROM pg_attribute WHERE attrelid = tabela::oid AND attnum = coluna $$;
CREATE OR REPLACE FUNCTION sys.ident_current(tabela text) RETURNS numeric LANGUAGE plpgsql AS $$
DECLARE seq text; v numeric;
BEGIN
  SELECT pg_get_serial_sequence(a.attrelid::regclass::text, a.attname) INTO seq FROM pg_attribute a
   WHERE a.attrelid = sys.object_id(tabela)::oid AND a.attidentity <> '';
  IF seq IS NULL THEN RETURN NULL; END IF;
  EXECUTE 'SELECT last_value FROM ' || seq INTO v;
  RETURN v;
END $$;

-- the last identity value this session made (the stand-in runs no trigger, so the session's is the batch's)
CREATE OR REPLACE FUNCTION sys.scope_identity() RETURNS numeric LANGUAGE plpgsql AS $$
BEGIN
  RETURN lastval();
EXCEPTION WHEN object_not_in_prerequisite_state THEN RETURN NULL;
END $$;

-- BIT is boolean here: compared with 0 and 1, and set with them
CREATE OR REPLACE FUNCTION sys.ss_bool_int_eq(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
CREATE OR REPLACE FUNCTION sys.ss_bool_int_ne(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> ($2 <> 0)';
DO $$ BEGIN
  CREATE OPERATOR sys.= (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = sys.ss_bool_int_eq);
  CREATE OPERATOR sys.<> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = sys.ss_bool_int_ne);
EXCEPTION WHEN duplicate_function THEN NULL; END $$;
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'int4'::regtype AND casttarget = 'bool'::regtype;
