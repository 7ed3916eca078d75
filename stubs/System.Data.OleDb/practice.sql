-- Stand-in for the practice database behind the VisOLEDB provider: the tables and columns that
-- LoginCOMWrapper reads, in their plainest form, with a few sample rows. Names are kept in upper
-- case, as the searches upper-case their text. auditflag 1 marks a current row, 0 a deleted one.
DROP SCHEMA IF EXISTS dbo CASCADE;
DROP TABLE IF EXISTS patient, height, weight;

CREATE SCHEMA dbo;
CREATE FUNCTION dbo.sex(code integer) RETURNS text LANGUAGE sql IMMUTABLE
    AS $$ SELECT CASE code WHEN 1 THEN 'M' WHEN 2 THEN 'F' ELSE 'U' END $$;

CREATE TABLE patient (entity_id integer PRIMARY KEY, forename1 text, surname text, sex integer, dob date, nhs_no text, chi_no text, auditflag integer);
CREATE TABLE height (master_id integer, heightcm numeric, eventdate date, auditflag integer);
CREATE TABLE weight (master_id integer, weightkg numeric, eventdate date, auditflag integer);

INSERT INTO patient VALUES
    (1001, 'JOHN', 'SMITH', 1, '1962-11-05', '4857773456', '0511621234', 1),
    (1002, 'SMITA', 'PATEL', 2, '1985-03-14', '9434765919', '1403852345', 1),
    (1003, 'SMITH', 'SMITHSON', 1, '1990-07-21', 'TR0001003', '2107903456', 1),
    (1004, 'JANE', 'SMITH', 2, '1970-01-30', '4010232137', '3001704567', 0),
    (1005, 'ANN', 'LEE', 2, '1990-02-01', '9990001234', '0102901234', 1);

INSERT INTO height VALUES
    (1001, 178.0, '2019-04-02', 1),
    (1001, 177.5, '2023-09-18', 1),
    (1001, 180.0, '2024-01-01', 0),
    (1005, 165.0, '2022-05-10', 1);

INSERT INTO weight VALUES
    (1001, 82.4, '2023-09-18', 1),
    (1005, 61.2, '2022-05-10', 1);
