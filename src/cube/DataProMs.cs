/*
 * Looks up an asset, with its department's customer, by phone number, and inserts cube scan rows,
 * all through ODBC against the db_frims connection string. The phone lookup turns the number into
 * two candidate forms and passes both as parameters to the shared GetData helper. The object
 * overload of GetUserInfo then maps the first returned row into a BasicUserInfo. Database failures
 * come back as a returned message string, with null meaning success, and results come back through
 * out parameters.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.Odbc;
using System.Security.Principal;
using FrimsLib.safe;
using FrimsLib.basic;

namespace FrimsLib.cube
{
    public class DataProMs
    {
        /// <summary>
        /// Resolved once, when the type is initialized, and then shared by the lookup and the
        /// insert.
        /// </summary>
        public static readonly string db_frims = Constant.Conn("dataproms_frims");

        //Get Asset Info by cellno
        public string GetUserInfo(string cellno, out BasicUserInfo bUserInfo)
        {
            string strErr = null;
            bUserInfo = null;

            DataTable dt;
            // A null result means the query ran, even if it matched nothing.
            strErr = GetUserInfo(cellno, out dt);
            if (strErr == null)
            {
                // With no match, both bUserInfo and the returned string stay null, so callers must
                // check both. With several matches, only the first row is used.
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    bUserInfo = new BasicUserInfo();
                    bUserInfo.Asset_ID = dr["Asset_ID"].ToString();
                    bUserInfo.Dept_ID = dr["Dept_ID"].ToString();
                    bUserInfo.Cust_ID = dr["Cust_ID"].ToString();
                    bUserInfo.Asset_AppName = dr["Asset_AppName"].ToString().TrimEnd();
                    bUserInfo.Asset_Phone = dr["Asset_Phone"].ToString().TrimEnd();
                    try
                    {
                        // A missing customer gives a DBNull value, which leaves Conn_String unset.
                        if (dr["Cust_As_Cstr"] != DBNull.Value)
                            bUserInfo.Conn_String = dr["Cust_As_Cstr"].ToString().TrimEnd();
                    }
                    catch (Exception ex)
                    {
                        // The other fields are already set, so the caller gets a filled
                        // BasicUserInfo together with this error.
                        strErr = ex.Message;
                    }
                }
            }
            return strErr;
        }

        //Get Asset Info by cellno
        public string GetUserInfo(string cellno, out DataTable dt)
        {
            dt = null;

            // Builds the two forms of the number: 5551234567 (10 characters) gives 5551234567 and
            // 15551234567, and 15551234567 (11 characters) gives 5551234567 and 15551234567. Any
            // other length sends the same value twice, and a null cellno throws here.
            string subCellNo = cellno;
            string fullCellNo = cellno;
            if (cellno.Length == 10)
                fullCellNo = "1" + cellno;
            else if (cellno.Length == 11)
                subCellNo = cellno.Substring(1);

            string strSql = "SELECT A.Asset_ID, A.Dept_ID, B.Cust_ID, A.Asset_AppName, A.Asset_Phone, C.Cust_As_Cstr FROM Brims.dbo.Asset AS A LEFT JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID LEFT JOIN Brims.dbo.Customer AS C ON C.Cust_ID=B.Cust_ID WHERE A.Asset_Phone=? OR A.Asset_Phone=?";
            // ODBC binds the ? markers by position, not by name, so the array order must match the
            // two markers in the query.
            OdbcParameter[] parameters = new OdbcParameter[]
            {
                new OdbcParameter("@SubCellNo", subCellNo),
                new OdbcParameter("@FullCellNo", fullCellNo)
            };
            return GetData(db_frims, strSql, parameters, out dt);
        }

        #region Get And Set Data
        public string GetData(string connString, string sql, out DataTable dt)
        {
            return GetData(connString, sql, null, out dt);
        }

        private string GetData(string connString, string sql, OdbcParameter[] parameters, out DataTable dt)
        {
            string strErr = null;
            dt = null;
            using (OdbcConnection conn = new OdbcConnection(connString))
            {
                // If the connection fails to open, the method returns a fixed message and dt stays
                // null.
                try { conn.Open(); }
                catch (Exception ex)
                {
                    strErr = ex.Message;
                    return "FRIMS Database Connection Error.";
                }

                OdbcCommand cmd = null;
                OdbcDataReader reader = null;
                try
                {
                    cmd = new OdbcCommand(sql, conn);
                    if (parameters != null)
                        cmd.Parameters.AddRange(parameters);
                    // If execution throws, dt stays null. If Load fails partway, dt may hold a
                    // partly filled table, so check the returned string before using dt.
                    reader = cmd.ExecuteReader();
                    dt = new DataTable();
                    dt.Load(reader);
                }
                catch
                {
                    strErr = "Error for FRIMS Database Get Data Operation.";
                }
                finally
                {
                    // The reader is closed before its command is disposed. The using block closes
                    // the connection afterwards.
                    if (reader != null) reader.Close();
                    if (cmd != null) cmd.Dispose();
                }
            }
            return strErr;
        }
        #endregion

        #region Save/Update ProMs

        public string SaveDataOnFrims(CubeObject cubeObj, string data)
        {
            string strErr = null;

            // OSPC_Status is fixed at '0' in the SQL itself, which leaves nine markers for the
            // nine parameters added below.
            string sql = "INSERT INTO Brims.dbo.OrdScanProCube (OSPC_ProNo, OSPC_Guid, OSPC_Piece, OSPC_Length, OSPC_Width, OSPC_Height, OSPC_TrmNo, OSPC_Status, OSPC_Date, OSPC_Time) VALUES (?,?,?,?,?,?,?,'0',?,?)";

            using (OdbcConnection conn = new OdbcConnection(db_frims))
            {
                try { conn.Open(); }
                catch (Exception)
                { return "FRIMS Database Connection Error."; }

                OdbcCommand cmd = null;
                try
                {
                    cmd = new OdbcCommand(sql, conn);
                    // These parameters bind by position, so their order must follow the column
                    // list, not their names.
                    cmd.Parameters.AddWithValue("@ProNo", Text(cubeObj.ProNo));
                    cmd.Parameters.AddWithValue("@Guid", Text(cubeObj.Guid));
                    cmd.Parameters.AddWithValue("@Piece", Text(cubeObj.Piece));
                    cmd.Parameters.AddWithValue("@Length", Text(cubeObj.Length));
                    cmd.Parameters.AddWithValue("@Width", Text(cubeObj.Width));
                    cmd.Parameters.AddWithValue("@Height", Text(cubeObj.Height));
                    cmd.Parameters.AddWithValue("@TrmNo", Text(cubeObj.TrmNo));
                    cmd.Parameters.AddWithValue("@Date", Text(cubeObj.Date));
                    cmd.Parameters.AddWithValue("@Time", Text(cubeObj.Time));
                    cmd.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    strErr = "Error for FRIMS Database Set Data Operation.";
                }
                finally
                {
                    if (cmd != null) cmd.Dispose();
                }
            }
            return strErr;
        }

        /// <summary>
        /// A null becomes empty text rather than a database NULL. For example, a null Piece is
        /// stored as "". Any other value is stored as its ToString() output.
        /// </summary>
        private static string Text(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        #endregion
    }
}
