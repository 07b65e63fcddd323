/*
 * Takes batches of cube records from a phone and queues each one as JSON in the SaveCubeJson or
 * SaveCubeJsonDelete table, without writing to FRIMS.CUBE01 itself. UploadAs400Pro and
 * DeleteAs400Pro normalize each CubeObject, serialize it with JavaScriptSerializer and pass the
 * text to SaveCubeJsonData or SaveCubeJsonDeleteData, collecting any error strings. Each Save*
 * method opens its own connection from connstrm, inserts one row stamped with the current date and
 * time, and returns null on success or a message. GetSubmitSql, GetUpdateSql and GetSaveSql only
 * build SQL text, and DbPro runs a statement that is already built.
 */
using System;
using System.Data.Odbc;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using FrimsLib.safe;

namespace FrimsLib.cube
{
    class CubeProOthers
    {
        /// <summary>
        /// Connection string for every Save* method in this class, read once per instance from
        /// Constant.Conn with the key shown; DbPro takes its own string or connection instead.
        /// </summary>
        private string connstrm = Constant.Conn("minovio");

        /// <summary>
        /// Normalizes and serializes each record, then stores the JSON through SaveCubeJsonData
        /// with no Updated flag. The result holds one message per failed record, so an empty list
        /// means every insert succeeded, and an empty input gives an empty result. The objects in
        /// cubeObjList are changed in place.
        /// </summary>
        public List<String> UploadAs400Pro(List<CubeObject> cubeObjList, string phone, BasicUserInfo userObj)
        {
            List<string> retList = new List<string>();
            foreach (CubeObject cubeObj in cubeObjList)
            {
                // Dashes are stripped before serializing, so the stored JSON carries the compact
                // GUID form. A null Guid is left as it is.
                if (cubeObj.Guid != null && cubeObj.Guid.Contains("-"))
                    cubeObj.Guid = cubeObj.Guid.Replace("-", "");
                // A TrmNo that is null, empty or the text "NULL" in any casing, such as "null" or
                // "Null", becomes "0". IsNullOrEmpty is checked first, so ToUpper never runs on a
                // null.
                if (string.IsNullOrEmpty(cubeObj.TrmNo) || cubeObj.TrmNo.ToUpper() == "NULL")
                    cubeObj.TrmNo = "0";

                // Serialization comes after normalization, so the stored JSON holds the stripped
                // Guid and the defaulted TrmNo.
                JavaScriptSerializer ser = new JavaScriptSerializer();
                string data = ser.Serialize(cubeObj);
                // Null means the row was written; any other value is the error text kept for the
                // caller.
                string retMsg = this.SaveCubeJsonData(phone, data);
                if (retMsg != null) retList.Add(retMsg);
            }
            return retList;
        }

        /// <summary>
        /// Same normalization and serialization as UploadAs400Pro, but each JSON string goes to
        /// SaveCubeJsonDelete through SaveCubeJsonDeleteData, so the record is queued for deletion
        /// rather than upload.
        /// </summary>
        public List<String> DeleteAs400Pro(List<CubeObject> cubeObjList, string phone, BasicUserInfo userObj)
        {
            List<string> retList = new List<string>();
            foreach (CubeObject cubeObj in cubeObjList)
            {
                if (cubeObj.Guid != null && cubeObj.Guid.Contains("-"))
                    cubeObj.Guid = cubeObj.Guid.Replace("-", "");
                if (string.IsNullOrEmpty(cubeObj.TrmNo) || cubeObj.TrmNo.ToUpper() == "NULL")
                    cubeObj.TrmNo = "0";

                JavaScriptSerializer ser = new JavaScriptSerializer();
                string data = ser.Serialize(cubeObj);
                string retMsg = this.SaveCubeJsonDeleteData(phone, data);
                if (retMsg != null) retList.Add(retMsg);
            }
            return retList;
        }



        /// <summary>
        /// Stores a SQL statement's text in SaveCubeData with the current date and time. Returns
        /// null on success, the exception message if the insert fails, or the fixed "Database
        /// Connection Error." if the connection cannot be opened.
        /// </summary>
        public string SaveCubeInfo(string sql)
        {
            string retMsg = null;
            using (OdbcConnection conn = new OdbcConnection(connstrm))
            {
                try
                {
                    // Opening has its own try block, so a connection failure returns the fixed
                    // message at once, and the using block still disposes the connection on that
                    // early return.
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
                    // The date is eight digits, year first. The time is 24-hour hours and minutes
                    // with no separator, so 2:05 pm becomes "1405".
                    string nowDate = dt.ToString("yyyyMMdd");
                    string nowTime = dt.ToString("HHmm");
                    cmd = new OdbcCommand("INSERT INTO MinovioMobile.dbo.SaveCubeData (Querys, AddDate, AddTime) VALUES (?, ?, ?)", conn);
                    // ODBC binds ? markers by position, so these parameters must stay in the order
                    // of the column list; the @ names are only labels.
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
                    // cmd is still null if the OdbcCommand constructor threw, which is why it is
                    // checked before disposal.
                    if (cmd != null) cmd.Dispose();
                }
            }
            return retMsg;
        }

        /// <summary>
        /// Runs one non-query statement on a new connection built from connString and disposes that
        /// connection afterwards. The text runs as given, so any quoting must already be done, for
        /// example by GetSubmitSql or GetUpdateSql. Returns null on success.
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
        /// Overload for a caller that already holds an open connection. The connection is neither
        /// opened nor closed here, so the caller keeps ownership and can run several statements on
        /// it.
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

        /// <summary>
        /// Turns a value into text for a single-quoted SQL literal. Null becomes an empty string
        /// and each single quote is doubled, so a'b becomes a''b.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Builds, but does not run, a literal INSERT into FRIMS.CUBE01 with twelve values in the
        /// listed column order. User gets the same quote doubling as EscapeSql, and a null or empty
        /// user becomes ''.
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
        /// Builds a literal UPDATE for the rows whose GUID01 equals the record's Guid. GUID01 is
        /// not in the SET list, so the key is never rewritten, and if no row matches, running the
        /// statement changes nothing.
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
        /// Wraps a whole SQL statement as a string literal inside an INSERT into SaveCubeData.
        /// Doubling the quotes lets the embedded statement keep its own literals, so WHERE A='x' is
        /// stored as WHERE A=''x''. as_sql must not be null, because Replace is called on it.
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
        /// Same as SaveCubeInfo, but also writes Updated "1" and an UpdateDay equal to AddDate, so
        /// the row carries the flag on the day it is added.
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
        /// Queues one serialized record in SaveCubeJson with the phone number, the date and the
        /// time, leaving Updated and UpdateDay unset. UploadAs400Pro uses this writer for every
        /// record.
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
        /// Like SaveCubeJsonData, but the row is stored already flagged with Updated "1" and an
        /// UpdateDay equal to AddDate. This is the flag CubeProVt writes after a successful write
        /// to FRIMS.CUBE01.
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
        /// Delete counterpart of SaveCubeJsonData, writing to SaveCubeJsonDelete; DeleteAs400Pro
        /// sends every record here.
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
        /// Delete counterpart of SaveCubeJsonUpdated: the row goes to SaveCubeJsonDelete already
        /// flagged with Updated "1" and the current date.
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
