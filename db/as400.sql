-- AS400 (iSeries) database, stood in for by PostgreSQL database as400: the cube table in the
-- libraries PRODCTLIBR and FRIMS (schemas prodctlibr and frims). The code writes every column
-- as text.

CREATE TABLE IF NOT EXISTS prodctlibr.CUBE01 (
    PROBILL01 varchar, GUID01 varchar, LENGTH01 varchar, WIDTH01 varchar, HEIGHT01 varchar,
    TERMINAL01 varchar, OPERATOR01 varchar, DATE01 varchar, TIME01 varchar, PIECES01 varchar,
    PHONE01 varchar, USER01 varchar
);

CREATE TABLE IF NOT EXISTS frims.CUBE01 (LIKE prodctlibr.CUBE01);
