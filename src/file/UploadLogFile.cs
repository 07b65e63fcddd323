/*
 * Saves an uploaded log under the upload-log root and records it in DocCapture. SaveFile takes the
 * sub-path QuickCheckSubPath derives from that root and the current time, and names the file from
 * the asset ID, a file-time stamp and the extension of head.Name. SaveIntoDb then inserts the
 * path. Any failing step returns an Error Result with its message, and null means success.
 */
using System;
using System.Web;
using FrimsLib.safe;

namespace FrimsLib.file
{
    class UploadLogFile
    {
        public Result SaveFile(BasicUserInfo userInfo, FileHead head, byte[] f_bytes)
        {

            Result res = null;

            String shareFP = SysInfo.instance.GetServerUploadLogPath();

            DateTime fpNow = DateTime.Now;
            // ToFileTimeUtc gives 100-nanosecond ticks in UTC, taken from the same fpNow that
            // selects the sub-path.
            string subId = fpNow.ToFileTimeUtc().ToString();
            shareFP = Utilities.QuickCheckSubPath(shareFP, fpNow);

            // Nothing is written unless the derived folder exists at this point.
            if (!System.IO.Directory.Exists(shareFP))
            {
                res = new Result();
                res.status = "Error";
                res.data.Add("Cannot create sub-folder for saving file.");
                return res;
            }

            System.IO.FileInfo file = new System.IO.FileInfo(head.Name);

            // For example, asset D4 with "app.log" gives shareFP\D4_<ticks>.log; only the
            // extension of the client's name survives.
            string strFn = shareFP + "\\" + userInfo.Asset_ID + "_" + subId + file.Extension;

            string strErr = Utilities.WriteFile(strFn, f_bytes);

            if (strErr != null)
            {
                res = new Result();
                res.status = "Error";
                res.data.Add(strErr);
                return res;
            }

            // The row is inserted only after a successful write, so an insert error is reported
            // with the log already on disk.
            strErr = SaveIntoDb(userInfo.Asset_ID, strFn, head);

            if (strErr != null)
            {
                res = new Result();
                res.status = "Error";
                res.data.Add(strErr);
                return res;
            }

            return res;
        }

        /// <summary>
        /// One connection per call, closed in finally. Returns null on success, or the exception's
        /// message.
        /// </summary>
        private string SaveIntoDb(string assetId, string strFn, FileHead head)
        {
            string strErr = null;

            System.Data.Odbc.OdbcConnection con = null;
            System.Data.Odbc.OdbcCommand com = null;

            try
            {
                con = new System.Data.Odbc.OdbcConnection(Constant.db_con);
                con.Open();

                string strSql = GetSaveDbSql();
                com = new System.Data.Odbc.OdbcCommand(strSql, con);
                AddSaveDbParameters(com, assetId, strFn, head);
                com.ExecuteNonQuery();

                com.Dispose();

            }
            catch (Exception e)
            {
                strErr = e.Message;
            }
            finally
            {
                if (con != null) con.Close();
                if (com != null) com.Dispose();
            }

            return strErr;
        }

        private string GetSaveDbSql()
        {
            return "insert into brims.dbo.DocCapture (Asset_ID, DC_Date, DC_Type, DC_Url, DC_Note, DC_Unit) values (?, ?, ?, ?, ?, ?)";
        }

        private void AddSaveDbParameters(System.Data.Odbc.OdbcCommand com, string assetId, string strFn, FileHead head)
        {
            // The ? marks are bound in this order, not by name, so it must match the column list;
            // nulls become "".
            com.Parameters.AddWithValue("@Asset_ID", assetId ?? "");
            com.Parameters.AddWithValue("@DC_Date", DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            com.Parameters.AddWithValue("@DC_Type", head.Type.ToString());
            com.Parameters.AddWithValue("@DC_Url", strFn ?? "");
            com.Parameters.AddWithValue("@DC_Note", head.Note ?? "");
            com.Parameters.AddWithValue("@DC_Unit", head.Unit ?? "");
        }
    }
}
