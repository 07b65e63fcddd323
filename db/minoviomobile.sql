-- MinovioMobile database (PostgreSQL stand-in for the SQL Server one, loaded with search_path
-- dbo): the cube code's logs of SQL texts and JSON payloads. Every value arrives as text.

CREATE TABLE IF NOT EXISTS dbo.SaveCubeData (
    Querys varchar, AddDate varchar, AddTime varchar, Updated varchar, UpdateDay varchar
);

CREATE TABLE IF NOT EXISTS dbo.SaveCubeJson (
    Phone varchar, Json varchar, AddDate varchar, AddTime varchar, Updated varchar,
    UpdateDay varchar
);

CREATE TABLE IF NOT EXISTS dbo.SaveCubeJsonDelete (LIKE dbo.SaveCubeJson);
