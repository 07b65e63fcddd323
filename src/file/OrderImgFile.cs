/*
 * Stores an order's picture and points the order detail row at it. SaveFile builds the name from
 * head.Unit and a file-time stamp under the order-image root. It then checks with IsInsideFolder
 * that the result stays in that folder and writes the bytes. SaveIntoDb finally sets OD_Pic_Dir1
 * on the OrderDetail row whose OD_ID equals head.Unit.
 */
using System;
using System.Web;
using FrimsLib.safe;

namespace FrimsLib.file
{
    class OrderImgFile
    {
        public Result SaveFile(BasicUserInfo userInfo, FileHead head, byte[] f_bytes)
        {

            // Null means the file was written and the update ran; otherwise an Error Result holds
            // one message.
            Result res = null;

            String shareFP = SysInfo.instance.GetServerOrderImgPath();

            DateTime fpNow = DateTime.Now;
            string subId = fpNow.ToFileTimeUtc().ToString();
            shareFP = Utilities.QuickCheckSubPath(shareFP, fpNow);

            if (!System.IO.Directory.Exists(shareFP))
            {
                res = new Result();
                res.status = "Error";
                res.data.Add("Cannot create sub-folder for saving file.");
                return res;
            }

            System.IO.FileInfo file = new System.IO.FileInfo(head.Name);

            // head.Unit is header text placed directly in the name: Unit "88" with "photo.jpg"
            // gives shareFP\88_<ticks>.jpg. A Unit holding ..\ segments could resolve elsewhere,
            // and the next check rejects that.
            string strFn = shareFP + "\\" + head.Unit + "_" + subId + file.Extension;

            if (!IsInsideFolder(shareFP, strFn))
            {
                res = new Result();
                res.status = "Error";
                res.data.Add("Invalid file name.");
                return res;
            }

            string strErr = Utilities.WriteFile(strFn, f_bytes);

            if (strErr != null)
            {
                res = new Result();
                res.status = "Error";
                res.data.Add(strErr);
                return res;
            }


            // Runs only after a successful write, so an update error is reported while the picture
            // stays on disk.
            strErr = SaveIntoDb(strFn, head);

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
        /// GetFullPath resolves "." and ".." before the prefix test. The appended separator stops
        /// C:\img2\a.jpg from matching the folder C:\img, and the comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string fullname)
        {
            // SaveFile joins the name to the folder with '\\', so the folder ends with that too.
            string basePath = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + "\\";
            string target = System.IO.Path.GetFullPath(fullname);
            return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns null or the exception's message. An OD_ID with no matching row updates nothing
        /// and still returns null.
        /// </summary>
        private string SaveIntoDb(string strFn, FileHead head)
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
                // Bound by position: the path fills the first ? and the ID fills the second.
                com.Parameters.AddWithValue("@OD_Pic_Dir1", strFn ?? "");
                com.Parameters.AddWithValue("@OD_ID", head.Unit ?? "");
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
            return "update OrderDetail set OD_Pic_Dir1=? where OD_ID=?";
        }
    }
}
