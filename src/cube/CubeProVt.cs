/*
 * Writes batches of cube records from a phone straight into FRIMS.CUBE01 through the connection
 * string in the caller's BasicUserInfo, and logs each record's JSON in SaveCubeJson or
 * SaveCubeJsonDelete. UploadAs400Pro and DeleteAs400Pro normalize each CubeObject and serialize
 * it. They then call DbUploadAs400Pro, which updates the rows with that GUID if any exist and
 * inserts otherwise, or DbDeleteAs400Pro, which deletes by GUID. On success the JSON is logged
 * with Updated "1"; on failure the error goes back to the caller and the JSON is logged without
 * the flag. Both Db methods also pass the record to DataProMs.SaveDataOnFrims, except on the
 * early-return paths noted below.
 */
using System;
using System.Data.Odbc;
using System.Web.Script.Serialization;
using System.Data;
using System.Collections.Generic;
using FrimsLib.safe;

namespace FrimsLib.cube
{
    class CubeProVt
    {
        /// <summary>
        /// Connection string for the SaveCubeData and SaveCubeJson logging tables; writes to
        /// FRIMS.CUBE01 use userObj.Conn_String instead.
        /// </summary>
        private string connstrm = Constant.Conn("minovio");

        /// <summary>
        /// Writes each record to FRIMS.CUBE01 and then logs its JSON. On success the JSON goes
        /// through SaveCubeJsonUpdated; on failure the message is added to the returned list and
        /// the JSON goes through SaveCubeJsonData, leaving the row unflagged. The results of the
        /// logging calls are ignored, so a failed log does not appear in the list. The records are
        /// changed in place.
        /// </summary>
        public List<String> UploadAs400Pro(List<CubeObject> cubeObjList, string phone, BasicUserInfo userObj)
        {
            List<string> retList = new List<string>();
            foreach (CubeObject cubeObj in cubeObjList)
            {
                if (cubeObj.Guid != null && cubeObj.Guid.Contains("-"))
                    cubeObj.Guid = cubeObj.Guid.Replace("-", "");
                // Unlike CubeProOthers, only a null or empty TrmNo becomes "0"; the text "NULL" is
                // kept as it is.
                if (string.IsNullOrEmpty(cubeObj.TrmNo))
                    cubeObj.TrmNo = "0";

                // The JSON is built after normalization and goes both to DbUploadAs400Pro, for
                // SaveDataOnFrims, and to the log.
                JavaScriptSerializer ser = new JavaScriptSerializer();
                string data = ser.Serialize(cubeObj);

                string retMsg = this.DbUploadAs400Pro(cubeObj, phone, userObj, data);
                // Null means the update or insert ran without error.
                if (retMsg == null)
                {
                    this.SaveCubeJsonUpdated(phone, data);
                }
                else
                {
                    retList.Add(retMsg);
                    this.SaveCubeJsonData(phone, data);
                }
            }
            return retList;
        }

        /// <summary>
        /// Delete path with the same normalization. DbDeleteAs400Pro removes the rows by GUID, then
        /// the JSON is logged to SaveCubeJsonDelete, flagged with Updated "1" only when the delete
        /// reported no error.
        /// </summary>
        public List<String> DeleteAs400Pro(List<CubeObject> cubeObjList, string phone, BasicUserInfo userObj)
        {
            List<string> retList = new List<string>();
            foreach (CubeObject cubeObj in cubeObjList)
            {
                if (cubeObj.Guid != null && cubeObj.Guid.Contains("-"))
                    cubeObj.Guid = cubeObj.Guid.Replace("-", "");
                if (string.IsNullOrEmpty(cubeObj.TrmNo))
                    cubeObj.TrmNo = "0";

                JavaScriptSerializer ser = new JavaScriptSerializer();
                string data = ser.Serialize(cubeObj);

                string retMsg = this.DbDeleteAs400Pro(cubeObj, phone, userObj, data);
                if (retMsg == null)
                {
                    this.SaveCubeJsonDeleteUpdated(phone, data);
                }
                else
                {
                    retList.Add(retMsg); 
                    this.SaveCubeJsonDeleteData(phone, data);
                }
            }
            return retList;
        }

        /// <summary>
        /// Upserts one record into FRIMS.CUBE01, keyed by GUID01. A SELECT checks whether any row
        /// exists, then DbProWithValues runs an UPDATE or an INSERT on the same open connection.
        /// Returns null on success, "Database Connection Error." if opening fails, the fixed
        /// update-error text if the write fails, or a fixed read-error text if the SELECT throws.
        /// </summary>
        public string DbUploadAs400Pro(CubeObject cubeObj, string phone, BasicUserInfo userObj, string data)
        {
            string retMsg = null;
            using (OdbcConnection conn = new OdbcConnection(userObj.Conn_String))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    retMsg = e.Message;
                    return "Database Connection Error.";
                }
                // Both are declared outside the try block so the finally block can release
                // whichever of them was created.
                OdbcCommand cmd = null; OdbcDataReader reader = null;
                try
                {
                    string sql_r = "SELECT * FROM FRIMS.CUBE01 WHERE GUID01=?";
                    cmd = new OdbcCommand(sql_r, conn);
                    // A null Guid is bound as an empty string, so it matches rows whose GUID01 is
                    // empty; the INSERT below binds a null Guid the same way through
                    // DbProWithValues.
                    cmd.Parameters.AddWithValue("@GUID01", cubeObj.Guid ?? "");
                    reader = cmd.ExecuteReader();
                    // Load pulls every matching row into memory, but only the count is used. One
                    // or more matches, duplicates included, leads to the UPDATE, which then
                    // rewrites every row with that GUID.
                    DataTable resultSet = new DataTable();
                    resultSet.Load(reader);

                    if (resultSet != null && resultSet.Rows.Count > 0)
                    {
                        string sql_u = "UPDATE FRIMS.CUBE01 SET PROBILL01=?,LENGTH01=?,WIDTH01=?,HEIGHT01=?,TERMINAL01=?,OPERATOR01=?,DATE01=?,TIME01=?,PIECES01=?,PHONE01=?,USER01=? WHERE GUID01=?";
                        // Twelve values in the order of the ? markers: the eleven SET columns,
                        // then Guid for the WHERE clause. Reordering either the SQL or this list
                        // would put values into the wrong columns.
                        string ret_u_msg = this.DbProWithValues(conn, sql_u, cubeObj.ProNo, cubeObj.Length, cubeObj.Width, cubeObj.Height, cubeObj.TrmNo, cubeObj.Operator, cubeObj.Date, cubeObj.Time, cubeObj.Piece, phone, cubeObj.User, cubeObj.Guid);
                        // Returning here, inside the using block, skips the SaveDataOnFrims call
                        // below, though the connection is still disposed.
                        if (ret_u_msg != null) return "Update Cube Data into AS400 Error;";
                    }
                    else
                    {
                        // Insert
                        string sql_i = "INSERT INTO FRIMS.CUBE01 (PROBILL01,GUID01,LENGTH01,WIDTH01,HEIGHT01,TERMINAL01,OPERATOR01,DATE01,TIME01,PIECES01,PHONE01,USER01) VALUES (?,?,?,?,?,?,?,?,?,?,?,?)";
                        // Here Guid is the second value, matching GUID01's place in the column
                        // list.
                        string ret_i_msg = this.DbProWithValues(conn, sql_i, cubeObj.ProNo, cubeObj.Guid, cubeObj.Length, cubeObj.Width, cubeObj.Height, cubeObj.TrmNo, cubeObj.Operator, cubeObj.Date, cubeObj.Time, cubeObj.Piece, phone, cubeObj.User);
                        if (ret_i_msg != null) return "Update Cube Data into AS400 Error;";
                    }
                }
                catch
                {
                    // The exception itself is discarded, and execution falls through to
                    // SaveDataOnFrims with this message set.
                    retMsg = "Error for AS400 Database Get Data Operation.";
                }
                finally
                {
                    if (reader != null)
                    {
                        // Errors while closing the reader are swallowed, so the command disposal
                        // after it still runs.
                        try { reader.Close(); reader.Dispose(); }
                        catch { }
                    }
                    if (cmd != null) cmd.Dispose();
                }
            }

            // Reached only when the connection opened and neither the update nor the insert
            // returned early. The read-error case also reaches this point, with retMsg set.
            DataProMs dtProMsObj = new DataProMs();
            dtProMsObj.SaveDataOnFrims(cubeObj, data);
            return retMsg;
        }

        /// <summary>
        /// Removes every FRIMS.CUBE01 row with the record's GUID. A GUID that matches nothing is
        /// not an error, because the affected row count is not checked. Returns null, the
        /// connection error text, or a fixed delete-error text.
        /// </summary>
        public string DbDeleteAs400Pro(CubeObject cubeObj, string phone, BasicUserInfo userObj, string data)
        {
            string retMsg = null;
            using (OdbcConnection conn = new OdbcConnection(userObj.Conn_String))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    retMsg = e.Message;
                    return "Database Connection Error.";
                }
                OdbcCommand cmd = null;
                try
                {
                    string sql_d = "DELETE FROM FRIMS.CUBE01 WHERE GUID01=?";
                    cmd = new OdbcCommand(sql_d, conn);
                    // As in the upsert, a null Guid is bound as "" and so targets rows with an
                    // empty GUID01.
                    cmd.Parameters.AddWithValue("@GUID01", cubeObj.Guid ?? "");
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                    retMsg = "Error for AS400 Database Delete Data Operation.";
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                }
            }

            // Runs after the delete whether or not it succeeded, but not after a connection
            // failure, which has already returned.
            DataProMs dtProMsObj = new DataProMs();
            dtProMsObj.SaveDataOnFrims(cubeObj, data);
            return retMsg;
        }

        /// <summary>
        /// Stores a SQL statement's text in SaveCubeData, stamped with the date as eight digits,
        /// year first, and the 24-hour time such as "1405". Returns null on success, the exception
        /// message on a failed insert, or the fixed connection error text.
        /// </summary>
        public string SaveCubeInfo(string sql)
        {
            string retMsg = null;
            using (OdbcConnection conn = new OdbcConnection(connstrm))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    retMsg = e.Message;
                    return "Database Connection Error.";
                }
                OdbcCommand cmd = null;
                try
                {
                    DateTime dt = DateTime.Now;
                    string nowDate = dt.ToString("yyyyMMdd");
                    string nowTime = dt.ToString("HHmm");
                    // The three parameters below bind to the ? markers by position, so they must
                    // follow the column order.
                    cmd = new OdbcCommand("INSERT INTO MinovioMobile.dbo.SaveCubeData (Querys, AddDate, AddTime) VALUES (?, ?, ?)", conn);
                    cmd.Parameters.Add("@Querys", System.Data.Odbc.OdbcType.NChar, 300).Value = sql;
                    cmd.Parameters.Add("@AddDate", System.Data.Odbc.OdbcType.NChar, 8).Value = nowDate;
                    cmd.Parameters.Add("@AddTime", System.Data.Odbc.OdbcType.NChar, 6).Value = nowTime;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    retMsg = e.Message;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                }
            }
            return retMsg;
        }

        /// <summary>
        /// Runs one already-built non-query statement on a new connection from connString,
        /// disposing it afterwards; returns null on success or an error text.
        /// </summary>
        public string DbPro(string connString, string sql)
        {
            string retMsg = null;
            using (OdbcConnection conn = new OdbcConnection(connString))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    retMsg = e.Message;
                    return "Database Connection Error.";
                }
                OdbcCommand cmd = null;
                try
                {
                    cmd = new OdbcCommand(sql, conn);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    retMsg = e.Message;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                }
            }
            return retMsg;
        }

        /// <summary>
        /// Runs a statement on a connection the caller has already opened and still owns; the
        /// connection is not closed here.
        /// </summary>
        public string DbPro(OdbcConnection conn, string sql)
        {
            string retMsg = null;
            OdbcCommand cmd = null;
            try
            {
                cmd = new OdbcCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                retMsg = e.Message;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
            }
            return retMsg;
        }

        private string DbProWithValues(OdbcConnection conn, string sql, params object[] values)
        {
            string retMsg = null;
            OdbcCommand cmd = null;
            try
            {
                cmd = new OdbcCommand(sql, conn);
                foreach (object value in values)
                    cmd.Parameters.AddWithValue("@p" + cmd.Parameters.Count, value == null ? "" : value.ToString());
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                retMsg = e.Message;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
            }
            return retMsg;
        }

        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal: null becomes "" and each ' becomes
        /// '', so a'b becomes a''b.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Builds the text of a literal INSERT into FRIMS.CUBE01 with the twelve values in column
        /// order; User gets the same quote doubling, and a null or empty user becomes ''.
        /// </summary>
        public string GetSubmitSql(CubeObject cubeObj, string phone)
        {
            string user = cubeObj.User;
            if (!string.IsNullOrEmpty(user)) user = user.Replace("'", "''");
            else user = "";
            string retSql = "INSERT INTO FRIMS.CUBE01 (PROBILL01,GUID01,LENGTH01,WIDTH01,HEIGHT01,TERMINAL01,OPERATOR01,DATE01,TIME01,PIECES01,PHONE01,USER01) VALUES ('" + EscapeSql(cubeObj.ProNo) + "','" + EscapeSql(cubeObj.Guid) + "','" + EscapeSql(cubeObj.Length) + "','" + EscapeSql(cubeObj.Width) + "','" + EscapeSql(cubeObj.Height) + "','" + EscapeSql(cubeObj.TrmNo) + "','" + EscapeSql(cubeObj.Operator) + "','" + EscapeSql(cubeObj.Date) + "','" + EscapeSql(cubeObj.Time) + "','" + EscapeSql(cubeObj.Piece) + "','" + EscapeSql(phone) + "','" + user + "')";
            return retSql;
        }

        /// <summary>
        /// Builds the text of a literal UPDATE that rewrites every column except GUID01 for the
        /// rows matching the record's Guid.
        /// </summary>
        public string GetUpdateSql(CubeObject cubeObj, string phone)
        {
            string user = cubeObj.User;
            if (!string.IsNullOrEmpty(user)) user = user.Replace("'", "''");
            else user = "";
            string retSql = "UPDATE FRIMS.CUBE01 SET PROBILL01='" + EscapeSql(cubeObj.ProNo) + "',LENGTH01='" + EscapeSql(cubeObj.Length) + "',WIDTH01='" + EscapeSql(cubeObj.Width) + "',HEIGHT01='" + EscapeSql(cubeObj.Height) + "',TERMINAL01='" + EscapeSql(cubeObj.TrmNo) + "',OPERATOR01='" + EscapeSql(cubeObj.Operator) + "',DATE01='" + EscapeSql(cubeObj.Date) + "',TIME01='" + EscapeSql(cubeObj.Time) + "',PIECES01='" + EscapeSql(cubeObj.Piece) + "',PHONE01='" + EscapeSql(phone) + "',USER01='" + user + "' WHERE GUID01='" + EscapeSql(cubeObj.Guid) + "'";
            return retSql;
        }


        /// <summary>
        /// Embeds a whole statement as a quoted value in an INSERT into SaveCubeData, doubling its
        /// quotes so that A='x' is stored as A=''x''. as_sql must not be null.
        /// </summary>
        public string GetSaveSql(string as_sql)
        {
            DateTime dt = DateTime.Now;
            string nowDate = dt.ToString("yyyyMMdd");
            string nowTime = dt.ToString("HHmm");

            string ls_sql = as_sql.Replace("'", "''");
            string retSql = "INSERT INTO MinovioMobile.dbo.SaveCubeData (Querys, AddDate, AddTime) VALUES ('" + ls_sql + "','" + nowDate + "','" + nowTime + "')";
            return retSql;
        }

        /// <summary>
        /// Same log insert as SaveCubeInfo, plus Updated "1" and an UpdateDay equal to AddDate.
        /// </summary>
        public string SaveCubeInfoUpdated(string sql)
        {
            string retMsg = null;
            using (OdbcConnection conn = new OdbcConnection(connstrm))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    retMsg = e.Message;
                    return "Database Connection Error.";
                }
                OdbcCommand cmd = null;
                try
                {
                    DateTime dt = DateTime.Now;
                    string nowDate = dt.ToString("yyyyMMdd");
                    string nowTime = dt.ToString("HHmm");
                    // Five positional markers, filled in the order of the parameters added below.
                    cmd = new OdbcCommand("INSERT INTO MinovioMobile.dbo.SaveCubeData (Querys, AddDate, AddTime, Updated, UpdateDay) VALUES (?, ?, ?, ?, ?)", conn);
                    cmd.Parameters.Add("@Querys", System.Data.Odbc.OdbcType.NChar, 300).Value = sql;
                    cmd.Parameters.Add("@AddDate", System.Data.Odbc.OdbcType.NChar, 8).Value = nowDate;
                    cmd.Parameters.Add("@AddTime", System.Data.Odbc.OdbcType.NChar, 6).Value = nowTime;
                    cmd.Parameters.Add("@Updated", System.Data.Odbc.OdbcType.NChar, 1).Value = "1";
                    cmd.Parameters.Add("@UpdateDay", System.Data.Odbc.OdbcType.NChar, 8).Value = nowDate;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    retMsg = e.Message;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                }
            }
            return retMsg;
        }

        /// <summary>
        /// Logs the JSON in SaveCubeJson without the Updated flag. UploadAs400Pro calls this only
        /// when the write to FRIMS.CUBE01 failed.
        /// </summary>
        public string SaveCubeJsonData(string phone, string data)
        {
            string retMsg = null;
            using (OdbcConnection conn = new OdbcConnection(connstrm))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    retMsg = e.Message;
                    return "Database Connection Error.";
                }
                OdbcCommand cmd = null;
                try
                {
                    DateTime dt = DateTime.Now;
                    string nowDate = dt.ToString("yyyyMMdd");
                    string nowTime = dt.ToString("HHmm");
                    cmd = new OdbcCommand("INSERT INTO MinovioMobile.dbo.SaveCubeJson (Phone, Json, AddDate, AddTime) VALUES (?, ?, ?, ?)", conn);
                    cmd.Parameters.Add("@Phone", System.Data.Odbc.OdbcType.NChar, 16).Value = phone;
                    cmd.Parameters.Add("@Json", System.Data.Odbc.OdbcType.NChar, 500).Value = data;
                    cmd.Parameters.Add("@AddDate", System.Data.Odbc.OdbcType.NChar, 8).Value = nowDate;
                    cmd.Parameters.Add("@AddTime", System.Data.Odbc.OdbcType.NChar, 6).Value = nowTime;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    retMsg = e.Message;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                }
            }
            return retMsg;
        }

        /// <summary>
        /// Logs the JSON in SaveCubeJson with Updated "1" and an UpdateDay equal to AddDate.
        /// UploadAs400Pro calls this only after a successful write.
        /// </summary>
        public string SaveCubeJsonUpdated(string phone, string data)
        {
            string retMsg = null;
            using (OdbcConnection conn = new OdbcConnection(connstrm))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    retMsg = e.Message;
                    return "Database Connection Error.";
                }
                OdbcCommand cmd = null;
                try
                {
                    DateTime dt = DateTime.Now;
                    string nowDate = dt.ToString("yyyyMMdd");
                    string nowTime = dt.ToString("HHmm");
                    cmd = new OdbcCommand("INSERT INTO MinovioMobile.dbo.SaveCubeJson (Phone, Json, AddDate, AddTime, Updated, UpdateDay) VALUES (?, ?, ?, ?, ?, ?)", conn);
                    cmd.Parameters.Add("@Phone", System.Data.Odbc.OdbcType.NChar, 16).Value = phone;
                    cmd.Parameters.Add("@Json", System.Data.Odbc.OdbcType.NChar, 500).Value = data;
                    cmd.Parameters.Add("@AddDate", System.Data.Odbc.OdbcType.NChar, 8).Value = nowDate;
                    cmd.Parameters.Add("@AddTime", System.Data.Odbc.OdbcType.NChar, 6).Value = nowTime;
                    cmd.Parameters.Add("@Updated", System.Data.Odbc.OdbcType.NChar, 1).Value = "1";
                    cmd.Parameters.Add("@UpdateDay", System.Data.Odbc.OdbcType.NChar, 8).Value = nowDate;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    retMsg = e.Message;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                }
            }
            return retMsg;
        }

        /// <summary>
        /// Logs the JSON in SaveCubeJsonDelete without the flag; DeleteAs400Pro uses it when the
        /// delete reported an error.
        /// </summary>
        public string SaveCubeJsonDeleteData(string phone, string data)
        {
            string retMsg = null;
            using (OdbcConnection conn = new OdbcConnection(connstrm))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    retMsg = e.Message;
                    return "Database Connection Error.";
                }
                OdbcCommand cmd = null;
                try
                {
                    DateTime dt = DateTime.Now;
                    string nowDate = dt.ToString("yyyyMMdd");
                    string nowTime = dt.ToString("HHmm");
                    cmd = new OdbcCommand("INSERT INTO MinovioMobile.dbo.SaveCubeJsonDelete (Phone, Json, AddDate, AddTime) VALUES (?, ?, ?, ?)", conn);
                    cmd.Parameters.Add("@Phone", System.Data.Odbc.OdbcType.NChar, 16).Value = phone;
                    cmd.Parameters.Add("@Json", System.Data.Odbc.OdbcType.NChar, 500).Value = data;
                    cmd.Parameters.Add("@AddDate", System.Data.Odbc.OdbcType.NChar, 8).Value = nowDate;
                    cmd.Parameters.Add("@AddTime", System.Data.Odbc.OdbcType.NChar, 6).Value = nowTime;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    retMsg = e.Message;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                }
            }
            return retMsg;
        }

        /// <summary>
        /// Logs the JSON in SaveCubeJsonDelete with Updated "1" and the current date;
        /// DeleteAs400Pro uses it when the delete ran without error.
        /// </summary>
        public string SaveCubeJsonDeleteUpdated(string phone, string data)
        {
            string retMsg = null;
            using (OdbcConnection conn = new OdbcConnection(connstrm))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    retMsg = e.Message;
                    return "Database Connection Error.";
                }
                OdbcCommand cmd = null;
                try
                {
                    DateTime dt = DateTime.Now;
                    string nowDate = dt.ToString("yyyyMMdd");
                    string nowTime = dt.ToString("HHmm");
                    cmd = new OdbcCommand("INSERT INTO MinovioMobile.dbo.SaveCubeJsonDelete (Phone, Json, AddDate, AddTime, Updated, UpdateDay) VALUES (?, ?, ?, ?, ?, ?)", conn);
                    cmd.Parameters.Add("@Phone", System.Data.Odbc.OdbcType.NChar, 16).Value = phone;
                    cmd.Parameters.Add("@Json", System.Data.Odbc.OdbcType.NChar, 500).Value = data;
                    cmd.Parameters.Add("@AddDate", System.Data.Odbc.OdbcType.NChar, 8).Value = nowDate;
                    cmd.Parameters.Add("@AddTime", System.Data.Odbc.OdbcType.NChar, 6).Value = nowTime;
                    cmd.Parameters.Add("@Updated", System.Data.Odbc.OdbcType.NChar, 1).Value = "1";
                    cmd.Parameters.Add("@UpdateDay", System.Data.Odbc.OdbcType.NChar, 8).Value = nowDate;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    retMsg = e.Message;
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                }
            }
            return retMsg;
        }

    }
}
