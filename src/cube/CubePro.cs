/*
 * Writes cube records into PRODCTLIBR.CUBE01 over ODBC and logs each record's JSON to
 * MinovioMobile staging tables. UploadAs400Pro and DeleteAs400Pro first normalize each record's
 * Guid and TrmNo and serialize it. They then run the AS400 write and stage the JSON, flagged
 * Updated=1 on success or unflagged on failure, and return the failure texts. Uploads look the
 * Guid up first, then update the matching row or insert a new one on the same connection. Database
 * methods catch open and command failures and return them as strings, null meaning success.
 * Methods taking an OdbcConnection use the caller's open connection instead of opening their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Odbc;

namespace FrimsLib.cube
{
    class CubePro
    {
        /// <summary>
        /// Connection string for the AS400, used only by the two-argument DbUploadAs400Pro; the
        /// four-argument overloads use the caller's Conn_String instead.
        /// </summary>
        private string connstra = Constant.Conn("cube_as400");
        /// <summary>
        /// Connection string for every MinovioMobile staging write (SaveCubeInfo,
        /// SaveCubeInfoUpdated and the four SaveCubeJson methods); looked up again for each new
        /// CubePro.
        /// </summary>
        private string connstrm = Constant.Conn("cube_minovio");
        /// <summary>
        /// Static, so it is looked up once when the type is first initialized and shared by every
        /// instance.
        /// </summary>
        public static readonly string db_frims = Constant.Conn("db_frims");

        /// <summary>
        /// Does not stop on a failed record: a failing record adds its message to the result and
        /// the loop moves on, so an empty result means every AS400 write returned null (an empty
        /// input also gives an empty result). Each record is staged as JSON whether it succeeded or
        /// not; the staging methods' own return values are not used here.
        /// </summary>
        public List<string> UploadAs400Pro(List<CubeObject> cubeObjList, string phone, safe.BasicUserInfo userObj)
        {
            List<string> lsRes = new List<string>();
            foreach (CubeObject cubeObj in cubeObjList)
            {
                // Mutates the caller's object: hyphens are removed, so ab-12-cd becomes ab12cd,
                // and that form is what GUID01 is matched on and what the JSON carries.
                if (cubeObj.Guid != null && cubeObj.Guid.Contains("-"))
                    cubeObj.Guid = cubeObj.Guid.Replace("-", "");

                // An empty, null or literal "null" terminal in any letter case (e.g. "Null") is
                // replaced by "0" before the write and the serialization.
                if (string.IsNullOrEmpty(cubeObj.TrmNo) || cubeObj.TrmNo.ToUpper() == "NULL")
                    cubeObj.TrmNo = "0";

                // Serialization happens after both normalizations, so the JSON passed on and
                // staged matches the values bound into CUBE01.
                System.Web.Script.Serialization.JavaScriptSerializer sr = new System.Web.Script.Serialization.JavaScriptSerializer();
                string data = sr.Serialize(cubeObj);

                // Null means the AS400 write succeeded; any other value is a message for the
                // caller.
                string errMsg = DbUploadAs400Pro(cubeObj, phone, userObj, data);
                if (errMsg == null)
                {
                    // On success the JSON goes to SaveCubeJson flagged Updated=1, with today's
                    // yyyyMMdd value as UpdateDay.
                    SaveCubeJsonUpdated(phone, data);
                }
                else
                {
                    // On failure the message is collected and the JSON is staged with no values
                    // supplied for Updated and UpdateDay.
                    lsRes.Add(errMsg);
                    SaveCubeJsonData(phone, data);
                }
            }

            return lsRes;
        }

        /// <summary>
        /// Same flow as UploadAs400Pro, staging to the delete log.
        /// </summary>
        public List<string> DeleteAs400Pro(List<CubeObject> cubeObjList, string phone, safe.BasicUserInfo userObj)
        {
            List<string> lsRes = new List<string>();
            foreach (CubeObject cubeObj in cubeObjList)
            {
                // Same normalization as the upload path, so the delete key matches Guids stored
                // without hyphens.
                if (cubeObj.Guid != null && cubeObj.Guid.Contains("-"))
                    cubeObj.Guid = cubeObj.Guid.Replace("-", "");

                if (string.IsNullOrEmpty(cubeObj.TrmNo) || cubeObj.TrmNo.ToUpper() == "NULL")
                    cubeObj.TrmNo = "0";

                System.Web.Script.Serialization.JavaScriptSerializer sr = new System.Web.Script.Serialization.JavaScriptSerializer();
                string data = sr.Serialize(cubeObj);

                string errMsg = DbDeleteAs400Pro(cubeObj, phone, userObj, data);
                if (errMsg == null)
                {
                    // Both outcomes go to SaveCubeJsonDelete instead of SaveCubeJson, with the
                    // same flagged versus unflagged split as the upload path.
                    SaveCubeJsonDeleteUpdated(phone, data);
                }
                else
                {
                    lsRes.Add(errMsg);
                    SaveCubeJsonDeleteData(phone, data);
                }
            }

            return lsRes;
        }

        /// <summary>
        /// Upserts one record into CUBE01 keyed by GUID01 on a connection built from the user's
        /// Conn_String, then hands the record and its JSON to DataProMs.SaveDataOnFrims. A
        /// connection failure returns "Database Connection Error." and a failed update or insert
        /// returns "Update Cube Data into AS400 Error;", both before SaveDataOnFrims runs; an
        /// exception from the lookup sets a generic message but still reaches SaveDataOnFrims.
        /// phone goes into PHONE01; data is used only for SaveDataOnFrims.
        /// </summary>
        public string DbUploadAs400Pro(CubeObject cubeObj, string phone, safe.BasicUserInfo userObj, string data)
        {
            string errMsg = null;
            // The using block owns the connection and closes it on every exit, including the early
            // returns below.
            using (OdbcConnection connection = new OdbcConnection(userObj.Conn_String))
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    // The exception text stays in the local; the caller receives only the fixed
                    // connection message.
                    errMsg = ex.Message;
                    return "Database Connection Error.";
                }

                // Declared outside the try so the finally block can dispose whichever objects were
                // actually created.
                OdbcCommand command = null;
                OdbcDataReader reader = null;
                try
                {
                    string sql = "SELECT * FROM PRODCTLIBR.CUBE01 WHERE GUID01=?";
                    command = new OdbcCommand(sql, connection);
                    // ODBC binds by position, so the name is only a label; a null Guid is looked
                    // up as an empty string.
                    command.Parameters.AddWithValue("@GUID01", cubeObj.Guid ?? "");
                    reader = command.ExecuteReader();

                    // Only whether any row came back matters: one or more rows lead to an UPDATE
                    // that rewrites every row with that GUID01, none leads to an INSERT.
                    DataTable dt = new DataTable();
                    dt.Load(reader);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Reuses the open connection; a return inside the try still runs the
                        // finally block, disposing reader and command, and the using block then
                        // closes the connection.
                        string res = DbUpdateCube(connection, cubeObj, phone);
                        if (res != null)
                            return "Update Cube Data into AS400 Error;";
                    }
                    else
                    {
                        // A failed insert returns the same text as a failed update.
                        string res = DbInsertCube(connection, cubeObj, phone);
                        if (res != null)
                            return "Update Cube Data into AS400 Error;";
                    }
                }
                catch(Exception)
                {
                    // Reached only when the SELECT or Load throws; the insert and update helpers
                    // catch their own exceptions and report through res instead.
                    errMsg = "Error for FRIMS Database Get Data Operation.";
                }
                finally
                {
                    if (reader != null)
                    {
                        // Close or dispose errors are swallowed, so they never replace the value
                        // being returned.
                        try
                        {
                            reader.Close();
                            reader.Dispose();
                        }
                        catch { }
                    }
                    if (command != null)
                        command.Dispose();
                }
            }
            
            // Runs after the connection is closed and only when no early return happened, so it
            // follows both successful writes and lookup exceptions.
            DataProMs dp = new DataProMs();
            dp.SaveDataOnFrims(cubeObj, data);

            return errMsg;
        }

        /// <summary>
        /// Deletes every CUBE01 row whose GUID01 matches, then calls SaveDataOnFrims with the
        /// record and JSON unless the connection could not be opened. The affected-row count is not
        /// read, so deleting a Guid that has no row returns null just like a real delete.
        /// </summary>
        public string DbDeleteAs400Pro(CubeObject cubeObj, string phone, safe.BasicUserInfo userObj, string data)
        {
            string errMsg = null;
            using (OdbcConnection connection = new OdbcConnection(userObj.Conn_String))
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                    return "Database Connection Error.";
                }

                OdbcCommand command = null;
                try
                {
                    string sql = "DELETE FROM PRODCTLIBR.CUBE01 WHERE GUID01=?";
                    command = new OdbcCommand(sql, connection);
                    command.Parameters.AddWithValue("@GUID01", cubeObj.Guid ?? "");
                    command.ExecuteNonQuery();
                }
                catch
                {
                    // Any delete failure collapses to this fixed text; the exception detail is
                    // discarded.
                    errMsg = "Error for AS400 Database Delete Data Operation.";
                }
                finally
                {
                    if (command != null)
                        command.Dispose();
                }
            }

            // Runs whether or not the delete succeeded, since the catch above does not return.
            DataProMs dp = new DataProMs();
            dp.SaveDataOnFrims(cubeObj, data);

            return errMsg;
        }

        /// <summary>
        /// Same GUID lookup and update-or-insert as the four-argument overload, but against
        /// connstra rather than a user connection string, and with no SaveDataOnFrims call
        /// afterwards.
        /// </summary>
        public string DbUploadAs400Pro(CubeObject cubeObj, string phone)
        {
            string errMsg = null;
            using (OdbcConnection connection = new OdbcConnection(connstra))
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                    return "Database Connection Error.";
                }

                OdbcCommand command = null;
                OdbcDataReader reader = null;
                try
                {
                    string sql = "SELECT * FROM PRODCTLIBR.CUBE01 WHERE GUID01=?";
                    command = new OdbcCommand(sql, connection);
                    command.Parameters.AddWithValue("@GUID01", cubeObj.Guid ?? "");
                    reader = command.ExecuteReader();

                    DataTable dt = new DataTable();
                    dt.Load(reader);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        string res = DbUpdateCube(connection, cubeObj, phone);
                        if (res != null)
                            return "Update Cube Data into AS400 Error;";
                    }
                    else
                    {
                        string res = DbInsertCube(connection, cubeObj, phone);
                        if (res != null)
                            return "Update Cube Data into AS400 Error;";
                    }
                }
                catch
                {
                    errMsg = "Error for FRIMS Database Get Data Operation.";
                }
                finally
                {
                    if (reader != null)
                    {
                        try
                        {
                            reader.Close();
                            reader.Dispose();
                        }
                        catch { }
                    }
                    if (command != null)
                        command.Dispose();
                }
            }
            return errMsg;
        }

        /// <summary>
        /// Logs a SQL text into MinovioMobile SaveCubeData with the current date and time, using
        /// bound parameters so the text needs no quote escaping, unlike GetSaveSql, which builds
        /// the same insert as a literal.
        /// </summary>
        public string SaveCubeInfo(string sql)
        {
            string errMsg = null;
            using (OdbcConnection connection = new OdbcConnection(connstrm))
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                    return "Database Connection Error.";
                }

                OdbcCommand command = null;
                try
                {
                    // One DateTime.Now read feeds both columns so date and time come from the same
                    // instant; a time of 14:05 gives AddTime 1405, and AddDate is eight digits in
                    // yyyyMMdd order.
                    DateTime dt = DateTime.Now;
                    string addDate = dt.ToString("yyyyMMdd");
                    string addTime = dt.ToString("HHmm");

                    string msSql = "INSERT INTO MinovioMobile.dbo.SaveCubeData (Querys, AddDate, AddTime) VALUES (?, ?, ?)";
                    command = new OdbcCommand(msSql, connection);
                    // The declared lengths set the NChar parameter sizes: 300 for the query text,
                    // 8 for the date and 6 for the four-digit time.
                    command.Parameters.Add("@Querys", OdbcType.NChar, 300).Value = sql;
                    command.Parameters.Add("@AddDate", OdbcType.NChar, 8).Value = addDate;
                    command.Parameters.Add("@AddTime", OdbcType.NChar, 6).Value = addTime;
                    command.ExecuteNonQuery();
                }
                catch(Exception ex)
                {
                    errMsg = ex.Message;
                }
                finally
                {
                    if (command != null)
                        command.Dispose();
                }
            }
            return errMsg;
        }

        /// <summary>
        /// Executes the given SQL text unchanged as a non-query on a new connection opened from
        /// connString; the affected-row count is discarded. Returns null on success, the fixed
        /// connection message if opening fails, or the exception message from execution.
        /// </summary>
        public string DbPro(string connString, string sql)
        {
            string errMsg = null;
            using (OdbcConnection connection = new OdbcConnection(connString))
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                    return "Database Connection Error.";
                }

                OdbcCommand command = null;
                try
                {
                    command = new OdbcCommand(sql, connection);
                    command.ExecuteNonQuery();
                }
                catch(Exception ex)
                {
                    errMsg = ex.Message;
                }
                finally
                {
                    if (command != null)
                        command.Dispose();
                }
            }
            return errMsg;
        }

        /// <summary>
        /// Same as the other DbPro but on a connection the caller owns: it must already be open and
        /// is left open; only the command is disposed.
        /// </summary>
        public string DbPro(OdbcConnection conn, string sql)
        {
            string errMsg = null;
            OdbcCommand command = null;
            try
            {
                command = new OdbcCommand(sql, conn);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }

            return errMsg;
        }

        /// <summary>
        /// Binds each value as a positional ? parameter in argument order, so the order of values
        /// must match the placeholders in sql; a null value is bound as an empty string. Returns
        /// null on success or the exception message.
        /// </summary>
        private static string DbProWithValues(OdbcConnection conn, string sql, params string[] values)
        {
            string errMsg = null;
            OdbcCommand command = null;
            try
            {
                command = new OdbcCommand(sql, conn);
                foreach (string value in values)
                    command.Parameters.AddWithValue("?", value ?? "");
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
            }
            finally
            {
                if (command != null)
                    command.Dispose();
            }

            return errMsg;
        }

        /// <summary>
        /// Twelve placeholders in column order; phone fills PHONE01 and cubeObj.User fills USER01.
        /// </summary>
        private static string DbInsertCube(OdbcConnection conn, CubeObject cubeObj, string phone)
        {
            string sql = "INSERT INTO PRODCTLIBR.CUBE01 (PROBILL01,GUID01,LENGTH01,WIDTH01,HEIGHT01,TERMINAL01,OPERATOR01,DATE01,TIME01,PIECES01,PHONE01,USER01) VALUES (?,?,?,?,?,?,?,?,?,?,?,?)";
            return DbProWithValues(conn, sql, cubeObj.ProNo, cubeObj.Guid, cubeObj.Length, cubeObj.Width, cubeObj.Height, cubeObj.TrmNo, cubeObj.Operator, cubeObj.Date, cubeObj.Time, cubeObj.Piece, phone, cubeObj.User);
        }

        /// <summary>
        /// Guid is passed last because GUID01=? in the WHERE clause is the twelfth placeholder; the
        /// SET list omits GUID01, so the key itself is never rewritten.
        /// </summary>
        private static string DbUpdateCube(OdbcConnection conn, CubeObject cubeObj, string phone)
        {
            string sql = "UPDATE PRODCTLIBR.CUBE01 SET PROBILL01=?,LENGTH01=?,WIDTH01=?,HEIGHT01=?,TERMINAL01=?,OPERATOR01=?,DATE01=?,TIME01=?,PIECES01=?,PHONE01=?,USER01=? WHERE GUID01=?";
            return DbProWithValues(conn, sql, cubeObj.ProNo, cubeObj.Length, cubeObj.Width, cubeObj.Height, cubeObj.TrmNo, cubeObj.Operator, cubeObj.Date, cubeObj.Time, cubeObj.Piece, phone, cubeObj.User, cubeObj.Guid);
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, e.g. O'Neil becomes O''Neil;
        /// null stays null, which concatenates as nothing and leaves an empty '' literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds the same INSERT as DbInsertCube with every value inlined as a quoted string
        /// literal, including Length, Width and Height, and returns the text without executing it.
        /// </summary>
        public string GetSubmitSql(CubeObject cubeObj, string phone)
        {
            // User gets the same quote doubling as EscapeSql, with null or empty mapped to an
            // empty string, so USER01 receives '' in either case.
            string userId = cubeObj.User;
            if (!string.IsNullOrEmpty(userId))
                userId = userId.Replace("'", "''");
            else
                userId = "";

            string sql = "INSERT INTO PRODCTLIBR.CUBE01 (PROBILL01,GUID01,LENGTH01,WIDTH01,HEIGHT01,TERMINAL01,OPERATOR01,DATE01,TIME01,PIECES01,PHONE01,USER01) VALUES ('" + EscapeSql(cubeObj.ProNo) + "','" + EscapeSql(cubeObj.Guid) + "','" + EscapeSql(cubeObj.Length) + "','" + EscapeSql(cubeObj.Width) + "','" + EscapeSql(cubeObj.Height) + "','" + EscapeSql(cubeObj.TrmNo) + "','" + EscapeSql(cubeObj.Operator) + "','" + EscapeSql(cubeObj.Date) + "','" + EscapeSql(cubeObj.Time) + "','" + EscapeSql(cubeObj.Piece) + "','" + EscapeSql(phone) + "','" + userId + "')";

            return sql;
        }

        /// <summary>
        /// Text form of DbUpdateCube: inline quoted literals with GUID01 only in the WHERE clause;
        /// nothing is executed.
        /// </summary>
        public string GetUpdateSql(CubeObject cubeObj, string phone)
        {
            string userId = cubeObj.User;
            if (!string.IsNullOrEmpty(userId))
                userId = userId.Replace("'", "''");
            else
                userId = "";

            string sql = "UPDATE PRODCTLIBR.CUBE01 SET PROBILL01='" + EscapeSql(cubeObj.ProNo) + "',LENGTH01='" + EscapeSql(cubeObj.Length) + "',WIDTH01='" + EscapeSql(cubeObj.Width) + "',HEIGHT01='" + EscapeSql(cubeObj.Height) + "',TERMINAL01='" + EscapeSql(cubeObj.TrmNo) + "',OPERATOR01='" + EscapeSql(cubeObj.Operator) + "',DATE01='" + EscapeSql(cubeObj.Date) + "',TIME01='" + EscapeSql(cubeObj.Time) + "',PIECES01='" + EscapeSql(cubeObj.Piece) + "',PHONE01='" + EscapeSql(phone) + "',USER01='" + userId + "' WHERE GUID01='" + EscapeSql(cubeObj.Guid) + "'";

            return sql;
        }

        /// <summary>
        /// Wraps an already built SQL text as the Querys value of a SaveCubeData insert. Quotes are
        /// doubled again, so O''Neil inside as_sql is written as O''''Neil and stored back as
        /// O''Neil. A null as_sql throws at Replace.
        /// </summary>
        public string GetSaveSql(string as_sql)
        {
            // Same date and time formats as SaveCubeInfo; both are digits only, so they are
            // inlined without escaping.
            DateTime dt = DateTime.Now;
            string addDate = dt.ToString("yyyyMMdd");
            string addTime = dt.ToString("HHmm");

            string querys = as_sql.Replace("'", "''");

            string sql = "INSERT INTO MinovioMobile.dbo.SaveCubeData (Querys, AddDate, AddTime) VALUES ('" + querys + "','" + addDate + "','" + addTime + "')";
            return sql;
        }

        /// <summary>
        /// Same as SaveCubeInfo but also sets Updated to 1 and UpdateDay to the same yyyyMMdd value
        /// as AddDate.
        /// </summary>
        public string SaveCubeInfoUpdated(string sql)
        {
            string errMsg = null;
            using (OdbcConnection connection = new OdbcConnection(connstrm))
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                    return "Database Connection Error.";
                }

                OdbcCommand command = null;
                try
                {
                    DateTime dt = DateTime.Now;
                    string addDate = dt.ToString("yyyyMMdd");
                    string addTime = dt.ToString("HHmm");

                    string msSql = "INSERT INTO MinovioMobile.dbo.SaveCubeData (Querys, AddDate, AddTime, Updated, UpdateDay) VALUES (?, ?, ?, ?, ?)";
                    command = new OdbcCommand(msSql, connection);
                    command.Parameters.Add("@Querys", OdbcType.NChar, 300).Value = sql;
                    command.Parameters.Add("@AddDate", OdbcType.NChar, 8).Value = addDate;
                    command.Parameters.Add("@AddTime", OdbcType.NChar, 6).Value = addTime;
                    command.Parameters.Add("@Updated", OdbcType.NChar, 1).Value = "1";
                    command.Parameters.Add("@UpdateDay", OdbcType.NChar, 8).Value = addDate;
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                }
                finally
                {
                    if (command != null)
                        command.Dispose();
                }
            }
            return errMsg;
        }

        /// <summary>
        /// Stages a record's JSON with its phone in SaveCubeJson without Updated or UpdateDay;
        /// UploadAs400Pro calls it for records whose AS400 write returned an error.
        /// </summary>
        public string SaveCubeJsonData(string phone, string data)
        {
            string errMsg = null;
            using (OdbcConnection connection = new OdbcConnection(connstrm))
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                    return "Database Connection Error.";
                }

                OdbcCommand command = null;
                try
                {
                    DateTime dt = DateTime.Now;
                    string addDate = dt.ToString("yyyyMMdd");
                    string addTime = dt.ToString("HHmm");

                    string msSql = "INSERT INTO MinovioMobile.dbo.SaveCubeJson (Phone, Json, AddDate, AddTime) VALUES (?, ?, ?, ?)";
                    command = new OdbcCommand(msSql, connection);
                    // Declared sizes are 16 for the phone and 500 for the JSON text.
                    command.Parameters.Add("@Phone", OdbcType.NChar, 16).Value = phone;
                    command.Parameters.Add("@Json", OdbcType.NChar, 500).Value = data;
                    command.Parameters.Add("@AddDate", OdbcType.NChar, 8).Value = addDate;
                    command.Parameters.Add("@AddTime", OdbcType.NChar, 6).Value = addTime;
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                }
                finally
                {
                    if (command != null)
                        command.Dispose();
                }
            }
            return errMsg;
        }

        /// <summary>
        /// Flagged counterpart of SaveCubeJsonData, called by UploadAs400Pro after a successful
        /// write; UpdateDay repeats AddDate.
        /// </summary>
        public string SaveCubeJsonUpdated(string phone, string data)
        {
            string errMsg = null;
            using (OdbcConnection connection = new OdbcConnection(connstrm))
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                    return "Database Connection Error.";
                }

                OdbcCommand command = null;
                try
                {
                    DateTime dt = DateTime.Now;
                    string addDate = dt.ToString("yyyyMMdd");
                    string addTime = dt.ToString("HHmm");

                    string msSql = "INSERT INTO MinovioMobile.dbo.SaveCubeJson (Phone, Json, AddDate, AddTime, Updated, UpdateDay) VALUES (?, ?, ?, ?, ?, ?)";
                    command = new OdbcCommand(msSql, connection);
                    command.Parameters.Add("@Phone", OdbcType.NChar, 16).Value = phone;
                    command.Parameters.Add("@Json", OdbcType.NChar, 500).Value = data;
                    command.Parameters.Add("@AddDate", OdbcType.NChar, 8).Value = addDate;
                    command.Parameters.Add("@AddTime", OdbcType.NChar, 6).Value = addTime;
                    command.Parameters.Add("@Updated", OdbcType.NChar, 1).Value = "1";
                    command.Parameters.Add("@UpdateDay", OdbcType.NChar, 8).Value = addDate;
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                }
                finally
                {
                    if (command != null)
                        command.Dispose();
                }
            }
            return errMsg;
        }

        /// <summary>
        /// Delete-path counterpart of SaveCubeJsonData, writing to SaveCubeJsonDelete;
        /// DeleteAs400Pro calls it when the delete returned an error.
        /// </summary>
        public string SaveCubeJsonDeleteData(string phone, string data)
        {
            string errMsg = null;
            using (OdbcConnection connection = new OdbcConnection(connstrm))
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                    return "Database Connection Error.";
                }

                OdbcCommand command = null;
                try
                {
                    DateTime dt = DateTime.Now;
                    string addDate = dt.ToString("yyyyMMdd");
                    string addTime = dt.ToString("HHmm");

                    string msSql = "INSERT INTO MinovioMobile.dbo.SaveCubeJsonDelete (Phone, Json, AddDate, AddTime) VALUES (?, ?, ?, ?)";
                    command = new OdbcCommand(msSql, connection);
                    command.Parameters.Add("@Phone", OdbcType.NChar, 16).Value = phone;
                    command.Parameters.Add("@Json", OdbcType.NChar, 500).Value = data;
                    command.Parameters.Add("@AddDate", OdbcType.NChar, 8).Value = addDate;
                    command.Parameters.Add("@AddTime", OdbcType.NChar, 6).Value = addTime;
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                }
                finally
                {
                    if (command != null)
                        command.Dispose();
                }
            }
            return errMsg;
        }

        /// <summary>
        /// Flagged counterpart written to SaveCubeJsonDelete after a delete that returned null,
        /// with UpdateDay equal to AddDate.
        /// </summary>
        public string SaveCubeJsonDeleteUpdated(string phone, string data)
        {
            string errMsg = null;
            using (OdbcConnection connection = new OdbcConnection(connstrm))
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                    return "Database Connection Error.";
                }

                OdbcCommand command = null;
                try
                {
                    DateTime dt = DateTime.Now;
                    string addDate = dt.ToString("yyyyMMdd");
                    string addTime = dt.ToString("HHmm");

                    string msSql = "INSERT INTO MinovioMobile.dbo.SaveCubeJsonDelete (Phone, Json, AddDate, AddTime, Updated, UpdateDay) VALUES (?, ?, ?, ?, ?, ?)";
                    command = new OdbcCommand(msSql, connection);
                    command.Parameters.Add("@Phone", OdbcType.NChar, 16).Value = phone;
                    command.Parameters.Add("@Json", OdbcType.NChar, 500).Value = data;
                    command.Parameters.Add("@AddDate", OdbcType.NChar, 8).Value = addDate;
                    command.Parameters.Add("@AddTime", OdbcType.NChar, 6).Value = addTime;
                    command.Parameters.Add("@Updated", OdbcType.NChar, 1).Value = "1";
                    command.Parameters.Add("@UpdateDay", OdbcType.NChar, 8).Value = addDate;
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                }
                finally
                {
                    if (command != null)
                        command.Dispose();
                }
            }
            return errMsg;
        }
    }
    
}
